/*
 * Drives the planet build grid each frame. It takes the local planet's active custom grid, scales
 * a grid sphere and an altitude sphere, tints the grid by command mode, and hands the platform
 * system's reform data and a cursor mask to the grid material. The cursor map and its GPU buffer
 * belong to one planet: they are rebuilt when the local planet changes and freed on destroy or
 * game end. Outside build commands, or without a loaded factory and grid, both renderers are
 * hidden.
 */
using UnityEngine;

public class UIBuildingGrid : MonoBehaviour
{
    public Renderer gridRnd;
    public Renderer altGridRnd;
    private Material material;
    private Material altMaterial;

    public Color buildColor;
    public Color destructColor;
    public Color reformColor;

    /// <summary>
    /// One byte per reform cell, kept all zero between frames; Update sets the cursor cells to 1
    /// only for the upload.
    /// </summary>
    byte[] reformCursorMap;
    public ComputeBuffer reformCursorBuffer;

    PlanetData reformMapPlanet;
    float displayScale;

    void Start()
    {
        // The materials are cloned so per-frame property changes leave the shared assets alone;
        // OnDestroy destroys the clones and unsubscribes.
        material = Instantiate(gridRnd.sharedMaterial);
        gridRnd.sharedMaterial = material;

        altMaterial = Instantiate(altGridRnd.sharedMaterial);
        altGridRnd.sharedMaterial = altMaterial;
        GameMain.onGameEnded += OnGameEnded;
    }
    void OnDestroy()
    {
        if (material != null)
        {
            GameObject.Destroy(material);
            material = null;
        }
        if (altMaterial != null)
        {
            GameObject.Destroy(altMaterial);
            altMaterial = null;
        }
        GameMain.onGameEnded -= OnGameEnded;
        FreeReformMap();
    }

    void Update()
    {
        PlanetData planet = GameMain.localPlanet;
        Player player = GameMain.mainPlayer;
        PlanetFactory factory = planet?.factory;
        // A planet without a loaded factory counts as none, so moving to it frees the reform map.
        if (factory == null || !planet.factoryLoaded)
        {
            planet = null;
        }
        if (reformMapPlanet != planet)
        {
            InitReformMap(planet);
        }
        PlanetGrid pg = null;
        // The grid index must fall within customGrids; otherwise both renderers are hidden.
        if (player != null && planet != null && planet.aux != null && planet.aux.activeGridIndex >= 0 && planet.aux.activeGridIndex < planet.aux.customGrids.Count)
        {
            pg = planet.aux.customGrids[planet.aux.activeGridIndex];
        }
        if(pg != null)
        {
            float trueRadius = planet.realRadius;
            int showingAltitude = player.controller.actionBuild.showingAltitude;
            float targetScale = trueRadius * 2f;//行星半径*2f；
            // For example, radius 200 and altitude 3 give (200 + 0.2 + 4) * 2 = 408.4.
            float targetAltScale = (trueRadius + 0.2f + showingAltitude * 1.3333333f) * 2f;//（行星半径+0.2f+展示高度*4f/3f）*2f；
            CommandState cmd = player.controller.cmd;
            // In this state the scale follows the length of cmd.test, and reform mode keeps it at
            // least (radius + 0.2) * 2.
            if (cmd.state == 1 && planet.type != EPlanetType.Gas)//指令状态为第存在灰色方块的状态
            {
                Vector3 test = cmd.test;
                targetScale = test.magnitude * 2f;//指令的试验量数值的大小（长度）*2f
                if (cmd.mode == 4)//若指令为改造
                {
                    float multi = (trueRadius + 0.2f) * 2f;//（行星半径+0.2f）*2f；
                    targetScale = targetScale > multi ? targetScale : multi;//取（指令的试验量数值的大小（长度）*2f和（行星半径+0.2f）*2f）中较大者
                }
            }

            // Gaps of more than 10 snap straight to the target; smaller gaps close by 20% per
            // frame, so 400 moving toward 404 becomes 400.8.
            if (Mathf.Abs(displayScale - targetScale) > 10f)
            {
                displayScale = targetScale;
            }
            else
            {
                displayScale = displayScale * 0.8f + targetScale * 0.2f;
            }

            PlatformSystem system = factory.platformSystem;
            int reformCursorMapLength = 0;
            if (reformCursorMap != null)
            {
                reformCursorMapLength = reformCursorMap.Length;
                // The cursor map's length must match the platform's maxReformCount.
                Assert.False(reformCursorMap.Length != system.maxReformCount, "断言失败：cursorMap长度不相等");
            }
            PlayerAction_Build actionBuild = player.controller.actionBuild;
            ComputeBuffer reformOffsetsBuffer = system.reformOffsetsBuffer;
            ComputeBuffer reformDataBuffer = system.reformDataBuffer;
            if (cmd.type == ECommand.Build)
            {
                gridRnd.enabled = true;
                gridRnd.transform.localScale = new Vector3(displayScale, displayScale, displayScale);//网格的X、Y、Z缩放等同于展示比例
                gridRnd.transform.rotation = pg.rotation;//网格的变换的旋转与操作中的自定义网格的值同步
                altGridRnd.enabled = (showingAltitude > 0);
                altGridRnd.transform.localScale = new Vector3(targetAltScale, targetAltScale, targetAltScale);//透明网格的X、Y、Z缩放等同于目标透明大小
                material.SetFloat("_Segment", (float)pg.segment);
                int[] reformIndices = actionBuild.reformIndices;
                int cursorCount = actionBuild.reformSize * actionBuild.reformSize;
                int mode = cmd.mode;
                // Only reform mode keeps cursorCount at reformSize squared; destruct and build set
                // it to 0, so they mark no cursor cells.
                if (mode < 0)//拆除
                {
                    material.SetColor("_TintColor", destructColor);
                    material.SetFloat("_ReformMode", 0f);
                    material.SetFloat("_ZMin", -0.5f);
                    cursorCount = 0;
                }
                else if (mode == 4)//改造
                {
                    material.SetColor("_TintColor", reformColor);
                    material.SetFloat("_ReformMode", 1f);
                    material.SetFloat("_ZMin", -1.5f);
                }
                else//建造
                {
                    material.SetColor("_TintColor", buildColor);
                    material.SetFloat("_ReformMode", 0f);
                    material.SetFloat("_ZMin", -0.5f);
                    cursorCount = 0;
                }

                // No cells are marked while the pointer is over the GUI, and negative or
                // out-of-range indices are skipped.
                if (!VFInput.onGUI)
                {
                    int reformIndex;
                    for (int i = 0; i < cursorCount; i++)
                    {
                        reformIndex = reformIndices[i];
                        if (reformIndex < 0)
                        {
                            continue;
                        }
                        if (reformIndex < reformCursorMapLength)
                        {
                            reformCursorMap[reformIndex] = 1;
                        }
                    }
                }
                if (system.reformData != null)
                {
                    reformDataBuffer.SetData(system.reformData);
                    material.SetBuffer("_DataBuffer", reformDataBuffer);
                }
                reformOffsetsBuffer.SetData(system.reformOffsets);
                // The byte map is uploaded as maxReformCount / 4 elements of 4 bytes, which packs
                // four cells into each element.
                reformCursorBuffer.SetData(reformCursorMap);
                material.SetBuffer("_OffsetsBuffer", reformOffsetsBuffer);
                material.SetBuffer("_CursorBuffer", reformCursorBuffer);
                // Clears the same cells again so the map is all zero for the next frame.
                if (!VFInput.onGUI)
                {
                    for (int j = 0; j < cursorCount; j++)
                    {
                        int reformIndex = reformIndices[j];
                        if (reformIndex < 0)
                        {
                            continue;
                        }
                        if (reformIndex < reformCursorMapLength)
                        {
                            reformCursorMap[reformIndex] = 0;
                        }
                    }
                }
            }
            else
            {
                gridRnd.enabled = false;
                altGridRnd.enabled = false;
            }
        }
        else
        {
            gridRnd.enabled = false;
            altGridRnd.enabled = false;
        }
    }

    /// <summary>
    /// Frees any previous map first; with no planet or no factory it leaves nothing allocated and
    /// reformMapPlanet null.
    /// </summary>
    public void InitReformMap(PlanetData localPlanet)
    {
        FreeReformMap();
        if (localPlanet == null || localPlanet.factory == null)
        {
            return;
        }
        int maxReformCount = localPlanet.factory.platformSystem.maxReformCount;
        reformCursorMap = new byte[maxReformCount];
        reformCursorBuffer = new ComputeBuffer(maxReformCount / 4, 4);
        reformMapPlanet = localPlanet;
    }

    public void FreeReformMap()
    {
        reformCursorMap = null;
        if (reformCursorBuffer != null)
        {
            reformCursorBuffer.Release();
            reformCursorBuffer = null;
        }
        reformMapPlanet = null;
    }

    public void OnGameEnded()
    {
        FreeReformMap();
    }
}
