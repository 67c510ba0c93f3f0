/*
 * Debug overlay component that draws selected debug views while it is active and a loaded factory
 * exists on the local planet. Update draws scene lines for cargo paths and the power system each
 * frame. OnGUI stacks GUI sections inside one DGUI debug panel with id 1, and each section or view
 * is switched by its own inspector flag.
 */
using UnityEngine;

public class GameDebug : MonoBehaviour
{
    public bool active;
    public GUISkin debugSkin;

    [Header("调试系统选择")]
    public bool debugCargoContainer;
    public bool debugEntities;
    public bool debugTraffic;
    public bool debugCargoPathInScene;
    public bool debugPowerSystem;
    /// <summary>
    /// Above 0, only that cargo path's curve is drawn; 0 or less draws every path.
    /// </summary>
    public int debugCargoPathIndex;

    /// <summary>
    /// True only when the game is running, a local planet exists with its factory loaded, and its
    /// factory, factory model and physics are all non-null. Update and OnGUI draw nothing
    /// otherwise.
    /// </summary>
    public bool inFactory {
        get {
            if (GameMain.isNull) {
                return false;
            }
            if (GameMain.localPlanet == null) {
                return false;
            }
            if (!GameMain.localPlanet.factoryLoaded) {
                return false;
            }
            Assert.NotNull(GameMain.localPlanet.factory);
            Assert.NotNull(GameMain.localPlanet.factoryModel);
            Assert.NotNull(GameMain.localPlanet.physics);
            if (GameMain.localPlanet.factory == null) {
                return false;
            }
            if (GameMain.localPlanet.factoryModel == null) {
                return false;
            }
            if (GameMain.localPlanet.physics == null) {
                return false;
            }
            return true;
        }
    }

    void Update()
    {
        if (!active || !inFactory) { return; }

        if (debugCargoPathInScene) {
            if (debugCargoPathIndex > 0) {
                GameMain.localPlanet.factory.cargoTraffic.DebugPathCurve(debugCargoPathIndex);
            }
            else {
                GameMain.localPlanet.factory.cargoTraffic.DebugPathCurves();
            }
        }
        if (debugPowerSystem) {
            GameMain.localPlanet.factory.powerSystem.DrawDebugLine();
        }
    }

    void OnGUI()
    {
        if (!active || !inFactory) { return; }
        // The debug skin replaces the current skin for the rest of this OnGUI call.
        GUI.skin = debugSkin;

        GUILayout.BeginHorizontal();

        // (left panels)
        DGUI.BeginDebugPanel(1);

        if (debugCargoContainer) {
            GameMain.localPlanet.factory.cargoContainer.DebugGUI();
        }
        if (debugEntities) {
            GameMain.localPlanet.factory.DebugEntityGUI();
        }
        if (debugTraffic) {
            GameMain.localPlanet.factory.cargoTraffic.DebugGUI();
        }
        if (debugPowerSystem) {
            GameMain.localPlanet.factory.powerSystem.DebugGUI();
        }

        DGUI.EndDebugPanel();

        GUILayout.EndHorizontal();
    }

    void OnPostRender() {}
}
