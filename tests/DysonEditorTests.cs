/*
 * Each test starts a new game, opens the Dyson sphere panel with the Y key and drives it through
 * simulated input. Press holds a key for one frame and releases it for another, and Find takes the
 * first active object of a name. OpenOnLayer1 clicks the layer, pause, grid and tool buttons in
 * that order. ScreenAt and Dir turn a longitude and latitude on a layer into the screen point a
 * click must hit. The asserts read the sphere's layers, nodes, frames and shells, and counters
 * hooked to the scenario's plan and delete events.
 */
namespace Tests;

using System.Linq;
using UnityEngine;
using Xunit;

// The Dyson sphere editor, opened by its key in a new game and driven with the mouse and keys as a player does.
[Collection("game")]
public class DysonEditorTests : System.IDisposable
{
	/// <summary>
	/// The panel and the sphere data belong to the game, so ending it after each test leaves
	/// nothing for the next.
	/// </summary>
	public void Dispose()
	{
		TestGame.EndGame();
	}

	/// <summary>
	/// One frame with the key down lets the update see it, and one frame with it up makes the next
	/// press a new one.
	/// </summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
		Host.Frames(1);
	}

	/// <summary>
	/// Inactive objects of the same name are skipped, and First throws if no active one exists.
	/// </summary>
	static T Find<T>(string name) where T : Component
	{
		return Engine.objects.First(o => o.name == name && o.activeInHierarchy).GetComponent<T>();
	}

	// the panel open on the local star's sphere with layer 1 selected, the game paused (the layer stops turning) and the given tool
	static UIDysonPanel OpenOnLayer1(string tool)
	{
		TestGame.NewGame();
		Press(KeyCode.Y);
		foreach (string name in new[] { "layer-1", "pause", "grid-1", tool }) // the graticule off: nodes go where clicked on the free sphere
		{
			RectTransform rect = Find<RectTransform>(name); // the pointer at the button's place, where the screen shows it
			TestGame.ClickAt(rect.TransformPoint(rect.rect.center));
		}
		Host.Frames(2);
		return UIRoot.instance.uiGame.dysonmap;
	}

	// where the layer's point at longitude lon and latitude lat (degrees, 0 0 faces the camera as the panel opens) is on the screen
	static Vector3 ScreenAt(UIDysonPanel panel, DysonSphereLayer layer, float lon, float lat)
	{
		// The point in the panel's scene is the direction scaled by orbitRadius * 0.00025 and
		// turned by the layer's current rotation; an orbit of 40000 gives a radius of 10. Pausing
		// in OpenOnLayer1 keeps currentRotation fixed between this computation and the click.
		return panel.screenCamera.WorldToScreenPoint(layer.currentRotation * (Dir(lon, lat) * (float)(layer.orbitRadius * 0.00025)));
	}

	static Vector3 Dir(float lon, float lat)
	{
		// Quaternion.Euler applies the latitude turn about x before the longitude turn about y, so
		// longitude is measured around the vertical axis from Vector3.back.
		return Quaternion.Euler(-lat, lon, 0f) * Vector3.back;
	}

	[Fact]
	public void TheKeyOpensTheLocalSphereWhereALayerIsAddedTheViewTurnsAndZoomsAndClosingAfterAnEditAsksToSave()
	{
		TestGame.NewGame();
		UIDysonPanel panel = UIRoot.instance.uiGame.dysonmap;
		Press(KeyCode.Y);
		Assert.True(panel.active);
		DysonSphere sphere = GameMain.data.dysonSpheres[GameMain.localStar.index];
		Assert.Same(sphere, panel.viewDysonSphere);
		Assert.Equal(ERenderPlace.Dysonmap, DysonSphere.renderPlace);
		Assert.Equal("Dyson Sphere of " + GameMain.localStar.displayName, Find<UnityEngine.UI.Text>("name").text);
		UIDysonOrbitGizmo orbit = Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<UIDysonOrbitGizmo>()).First(g => g != null && g.index == 1);
		// realRadius is a double, compared with the swarm orbit's float radius to one decimal
		// place.
		Assert.Equal(sphere.swarm.orbits[1].radius, (float)orbit.realRadius, 1);

		Assert.True(Host.Click("layer-add"));
		Host.Frames(2);
		double radius = Find<UIDysonOrbitGizmo>("layer-preview").realRadius;
		Assert.True(Host.Click("add-ok"));
		Host.Frames(2);
		// The added layer becomes layer 2, next to the existing layer 1.
		Assert.Equal(2, sphere.layerCount);
		Assert.Equal(radius, sphere.GetLayer(2).orbitRadius, 1);
		Assert.True(panel.modified);

		DysonMapCamera view = panel.screenCamera.GetComponent<DysonMapCamera>();
		float dist = view.dist;
		// A negative scroll held over 30 frames must zoom out by more than 30 percent.
		Input.SetScroll(-2f);
		Host.Frames(30);
		Assert.True(view.dist > dist * 1.3f);
		Input.SetMousePosition(new Vector3(900f, 500f, 0f));
		Host.Frames(1);
		Input.SetMouseButton(1, true);
		Host.Frames(1);
		Input.SetMousePosition(new Vector3(1000f, 500f, 0f));
		Host.Frames(30);
		Input.SetMouseButton(1, false);
		Assert.Equal(50f, view.yaw, 0); // a tenth of the pixels, five times over

		// After an edit, Y does not close the panel but shows a save prompt. messageButton1
		// ("Don't close") keeps the panel open, while messageButton2 closes it and rendering
		// returns to the universe.
		Press(KeyCode.Y);
		Assert.True(panel.active);
		Assert.Equal("Don't close", Find<UnityEngine.UI.Button>("messageButton1").GetComponentInChildren<UnityEngine.UI.Text>().text);
		Assert.True(Host.Click("messageButton1"));
		Host.Frames(2);
		Assert.True(panel.active);
		Press(KeyCode.Y);
		Assert.True(Host.Click("messageButton2"));
		Host.Frames(2);
		Assert.False(panel.active);
		Assert.Equal(ERenderPlace.Universe, DysonSphere.renderPlace);
	}

	// the tutorial tips, popped by then, stand clear of the orbit buttons
	[Fact]
	public void ANewOrbitTakesTheRadiusTypedInItsFieldAndShowsInTheOrbitList()
	{
		TestGame.NewGame();
		Host.Frames(150);
		Press(KeyCode.Y);
		foreach (string name in new[] { "orbit-add", "input" }) // the first input is the radius's
		{
			RectTransform rect = Find<RectTransform>(name);
			TestGame.ClickAt(rect.TransformPoint(rect.rect.center));
		}
		// The typed radius is committed with Return before add-ok is clicked.
		Input.TypeText("20000");
		Press(KeyCode.Return);
		foreach (string name in new[] { "add-ok", "orbit-2" })
		{
			RectTransform rect = Find<RectTransform>(name);
			TestGame.ClickAt(rect.TransformPoint(rect.rect.center));
		}
		// The new orbit takes index 2 in the swarm's orbits array, next to the existing orbit 1.
		Assert.Equal(20000f, UIRoot.instance.uiGame.dysonmap.viewDysonSphere.swarm.orbits[2].radius);
		Assert.Contains("UI Root/uiGame/dysonmap/left/dyson/orbit-info/id: Orbit 2", Host.Screen());
	}

	[Fact]
	public void NodesAndAFrameArePlannedWhereClickedACrowdedNodeIsRefusedWithATipAndSelectShowsTheNode()
	{
		UIDysonPanel panel = OpenOnLayer1("tool-node");
		DysonSphereLayer layer = panel.viewDysonSphere.GetLayer(1);
		int plannedNodes = 0;
		int plannedFrames = 0;
		// The counters rise once per planned node or frame, so they separate planning through the
		// scenario from the layer's counts.
		GameMain.gameScenario.onPlanDysonNode += () => plannedNodes++;
		GameMain.gameScenario.onPlanDysonFrame += () => plannedFrames++;
		TestGame.ClickAt(ScreenAt(panel, layer, 0f, 0f));
		// At 12 degrees of longitude and 5 of latitude, the second node lies far enough from the
		// first to be allowed; the click 2 degrees away below is refused as crowded.
		TestGame.ClickAt(ScreenAt(panel, layer, 12f, 5f));
		Assert.Equal(2, layer.nodeCount);
		// Node ids in nodePool start at 1, in the order the nodes were placed.
		DysonNode a = layer.nodePool[1];
		DysonNode b = layer.nodePool[2];
		Assert.True(Vector3.Dot(a.pos.normalized, Dir(0f, 0f)) > 0.9999f);
		Assert.True(Vector3.Dot(b.pos.normalized, Dir(12f, 5f)) > 0.9999f);

		TestGame.ClickAt(ScreenAt(panel, layer, 2f, 0f));
		Assert.Equal(2, layer.nodeCount);
		Assert.Equal("Layout too crowded", Find<UIScifiTip>("cursor-tip").tipText.text);

		Assert.True(Host.Click("tool-frame-geo"));
		TestGame.ClickAt(ScreenAt(panel, layer, 0f, 0f));
		TestGame.ClickAt(ScreenAt(panel, layer, 12f, 5f));
		Assert.Equal(1, layer.frameCount);
		// The frame drawn with tool-frame-geo has euler false.
		Assert.False(DysonNode.FrameBetween(a, b).euler);
		Assert.Equal(2, plannedNodes);
		Assert.Equal(1, plannedFrames);

		Assert.True(Host.Click("tool-select"));
		TestGame.ClickAt(ScreenAt(panel, layer, 12f, 5f));
		Assert.Equal("Dyson sphere node 1-2", Find<UnityEngine.UI.Text>("title").text);
	}

	[Fact]
	public void AShellIsRefusedOnAnOpenChainAndPlannedOnAClosedTriangleAndRemoveDeletesANodeWithItsFrames()
	{
		UIDysonPanel panel = OpenOnLayer1("tool-shell");
		DysonSphere sphere = panel.viewDysonSphere;
		DysonSphereLayer layer = sphere.GetLayer(1);
		float r = layer.orbitRadius;
		// The nodes and two frames are made directly on the layer rather than by clicks, which
		// leaves the triangle a-b-c open between c and a.
		int a = layer.NewDysonNode(0, Dir(0f, 0f) * r);
		int b = layer.NewDysonNode(0, Dir(12f, 0f) * r);
		int c = layer.NewDysonNode(0, Dir(6f, 10f) * r);
		layer.NewDysonFrame(0, a, b, false);
		layer.NewDysonFrame(0, b, c, false);
		int plannedShells = 0;
		int deletedNodes = 0;
		GameMain.gameScenario.onPlanDysonShell += () => plannedShells++;
		GameMain.gameScenario.onDeleteDysonNode += () => deletedNodes++;
		// A point inside the triangle with corners at (0, 0), (12, 0) and (6, 10) in longitude and
		// latitude.
		Vector3 inside = ScreenAt(panel, layer, 6f, 3f);
		TestGame.ClickAt(inside);
		Assert.Equal(0, layer.shellCount);

		layer.NewDysonFrame(0, c, a, false);
		// Moving one pixel off the click point and waiting two frames lets hover gizmos appear on
		// the three nodes of the closed triangle.
		Input.SetMousePosition(inside + Vector3.right);
		Host.Frames(2);
		UIDysonNodeHoverGizmo[] hovered = Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<UIDysonNodeHoverGizmo>()).Where(g => g != null).ToArray();
		Assert.Equal(new[] { a, b, c }, hovered.Select(g => g.node.id).OrderBy(id => id));
		TestGame.ClickAt(inside);
		Assert.Equal(1, layer.shellCount);
		Assert.Equal(1, plannedShells);

		DysonNode nodeB = layer.nodePool[b];
		// ConstructSp is called until node b's sp reaches spMax, so the removal below takes a
		// fully built node.
		while (nodeB.sp < nodeB.spMax)
		{
			sphere.ConstructSp(nodeB);
		}
		Assert.True(Host.Click("tool-remove"));
		TestGame.ClickAt(ScreenAt(panel, layer, 12f, 0f));
		Assert.Equal(2, layer.nodeCount);
		// The removed slot may be null or hold a reused node, so in either case its id must not be
		// b.
		Assert.NotEqual(b, layer.nodePool[b] == null ? 0 : layer.nodePool[b].id);
		Assert.Equal(1, layer.frameCount);
		// Only frame c-a is left: frames a-b and b-c went with node b, and the shell went with
		// them.
		Assert.NotNull(DysonNode.FrameBetween(layer.nodePool[a], layer.nodePool[c]));
		Assert.Equal(0, layer.shellCount);
		Assert.Equal(1, deletedNodes);
	}
}
