/*
 * Tests tools and components one at a time: the composer's document save and load, VertaBuffer
 * files, the ship path, editor undo and redo, the test-mode keys, the debug panel and the mesh
 * data renderer. Files go under TestSetup.Folder. Scene objects are created, driven with Host
 * frames and removed with DestroyImmediate, so the next test does not meet them.
 */
namespace Tests;

using System.IO;
using UnityEngine;
using UniverseBox;
using Xunit;

[Collection("game")]
public class ToolTests
{
	[Fact]
	public void TheComposerSavesADocumentWithTwoLayersAndLoadsItBack()
	{
		Host.Start();
		string doc = Path.Combine(TestSetup.Folder, "nebula.ubd");
		UniverseComposer composer = Engine.CreateSceneObject("composer", typeof(UniverseComposer)).GetComponent<UniverseComposer>();
		composer.docPath = doc;
		// Set on the prefab before any layer exists, so the new layers take it, as the load later
		// shows.
		composer.layerPrefab.textureSize = 16;
		// Set twice with a frame between: each frame is meant to add one layer, and two are
		// expected back.
		composer.addLayer = true;
		Host.Frames(1);
		composer.addLayer = true;
		Host.Frames(1);
		ComposeLayer[] layers = composer.GetComponentsInChildren<ComposeLayer>();
		layers[1].fov = 45f;
		layers[1].brushPaintTarget = EPaintTarget.Distort;
		Object.DestroyImmediate(composer.gameObject); // saves on destroy

		UniverseComposer loaded = Engine.CreateSceneObject("composer", typeof(UniverseComposer)).GetComponent<UniverseComposer>();
		loaded.docPath = doc;
		// Two frames let the new composer read the document at docPath.
		Host.Frames(2);
		layers = loaded.GetComponentsInChildren<ComposeLayer>();
		Xunit.Assert.Equal(new[] { "layer-1", "layer-2" }, System.Array.ConvertAll(layers, l => l.name));
		Xunit.Assert.Equal(45f, layers[1].fov);
		Xunit.Assert.Equal(EPaintTarget.Distort, layers[1].brushPaintTarget);
		Xunit.Assert.Equal(16, layers[1].textureSize);
		Object.DestroyImmediate(loaded.gameObject);
	}

	[Fact]
	public void AVertaBufferSavedToAFileLoadsBackTheSameData()
	{
		VertaBuffer saved = new VertaBuffer();
		saved.Expand(VertType.VNT, 3, 2);
		for (int i = 0; i < saved.data.Length; i++)
			saved.data[i] = i * 0.5f;
		string file = Path.Combine(TestSetup.Folder, "Verta", "drone.verta");
		saved.SaveToFile(file);
		VertaBuffer loaded = new VertaBuffer();
		Xunit.Assert.True(loaded.LoadFromFile(file));
		Xunit.Assert.Equal(VertType.VNT, loaded.vertexType);
		// A stride of 27 for 3 vertices gives 9 floats per vertex.
		Xunit.Assert.Equal(new[] { 3, 2, 27 }, new[] { loaded.vertexCount, loaded.frameCount, loaded.frameStride });
		Xunit.Assert.Equal(saved.data, loaded.data);
		// A failed load returns false and leaves data null.
		Xunit.Assert.False(loaded.LoadFromFile(file + ".missing"));
		Xunit.Assert.Null(loaded.data);
	}

	[Fact]
	public void TheShipPathRisesFromItsDockAndReachesTheOtherDockAtItsEnd()
	{
		Host.Start();
		TestShipPath ship = Engine.CreateSceneObject("ship", typeof(TestShipPath)).GetComponent<TestShipPath>();
		// The transforms are detached, so the positions set below are world positions that do not
		// move with the ship.
		foreach (Transform t in new[] { ship.planetA, ship.planetB, ship.dockA, ship.dockB })
			t.SetParent(null);
		ship.planetB.position = new Vector3(20f, 0f, 0f);
		ship.dockA.position = new Vector3(0f, 1f, 0f);
		ship.dockB.position = new Vector3(20f, 1f, 0f);
		ship.dir = 20.0; // one second from dock to dock
		Host.Frames(1);
		Xunit.Assert.True((ship.transform.position - ship.dockA.position).magnitude < 0.1f);
		Host.Frames(4);
		Xunit.Assert.True(ship.transform.position.y > 1f); // lifting off
		Host.Frames(60);
		// dir turns negative once the ship reaches the far dock.
		Xunit.Assert.True(ship.dir < 0.0);
		Host.Frames(1);
		Xunit.Assert.True((ship.transform.position - ship.dockB.position).magnitude < 0.5f);
		Object.DestroyImmediate(ship.gameObject);
	}

	[Fact]
	public void UndoAfterAModificationRestoresTheValueAndRedoAppliesItAgain()
	{
		float radius = 1f;
		EditorHistory history = new EditorHistory();
		history.Init();
		radius = 2f;
		history.AddAction(new EditorAction(() => radius = 1f, () => radius = 2f, true));
		history.Init(); // already initialized: the history stays
		Xunit.Assert.True(history.Undo());
		Xunit.Assert.Equal(1f, radius);
		Xunit.Assert.True(history.Redo());
		Xunit.Assert.Equal(2f, radius);
		// Nothing is left to redo after the one action.
		Xunit.Assert.False(history.Redo());

		// an unimportant change after an undo (a selection) is rolled back by redo, which then redoes the undone action
		history.Undo();
		int selected = 7;
		history.AddAction(new EditorAction(() => selected = 0, () => selected = 7, false));
		Xunit.Assert.True(history.Redo());
		// After the redo, radius is 2 and selected is 0, with one undo and no redo left.
		Xunit.Assert.Equal(new object[] { 2f, 0, 1, 0 }, new object[] { radius, selected, history.undoCount, history.redoCount });
		Xunit.Assert.True(history.isDirty);

		// Free then Init starts an empty history.
		history.Free();
		history.Init();
		Xunit.Assert.Equal(0, history.undoCount);
	}

	[Fact]
	public void TheTestActionTurnsOnWithShiftF4AndFinishesTheCurrentResearch()
	{
		TestGame.NewGame();
		GameHistoryData history = GameMain.history;
		Xunit.Assert.True(history.EnqueueTech(1001));
		// Keypad6 has no effect until Shift+F4 turns test mode on, and then it finishes the
		// current tech and clears currentTech to 0.
		Input.SetKey(KeyCode.Keypad6, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Keypad6, false);
		Xunit.Assert.False(history.TechUnlocked(1001)); // test mode is off
		Input.SetKey(KeyCode.LeftShift, true);
		Input.SetKey(KeyCode.F4, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.F4, false);
		Input.SetKey(KeyCode.LeftShift, false);
		Input.SetKey(KeyCode.Keypad6, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Keypad6, false);
		Xunit.Assert.True(history.TechUnlocked(1001));
		Xunit.Assert.Equal(0, history.currentTech);
	}

	[Fact]
	public void TheDebugPanelShowsTheTrafficPoolsOfTheLocalFactoryWhenActive()
	{
		TestGame.NewGame();
		GameDebug debug = Engine.CreateSceneObject("debug", typeof(GameDebug)).GetComponent<GameDebug>();
		debug.debugTraffic = true;
		Host.Frames(1);
		// GUI.shown records the labels drawn, and none is drawn while the panel is inactive.
		Xunit.Assert.DoesNotContain("Label: <b>Belts</b>", GUI.shown);
		debug.active = true;
		Host.Frames(1);
		CargoTraffic traffic = GameMain.localPlanet.factory.cargoTraffic;
		int at = GUI.shown.IndexOf("Label: <b>Paths</b>");
		// The four labels two places after the Paths heading must show the pool cursor and the
		// pool capacity.
		Xunit.Assert.Equal(new[] { "Label: Pool Cursor", "Label: " + traffic.pathCursor, "Label: Pool Capacity", "Label: " + traffic.pathPool.Length }, GUI.shown.GetRange(at + 2, 4));
		Object.DestroyImmediate(debug.gameObject);
	}

	// The plain mesh data asset fills the renderer's mesh: four vertices, one submesh of four triangles.
	[Fact]
	public void TheMeshDataRendererFillsItsMeshFromThePlainAsset()
	{
		Host.Start();
		MeshDataRenderer renderer = Engine.CreateSceneObject("mesh", typeof(MeshDataRenderer)).GetComponent<MeshDataRenderer>();
		renderer.meshAsset = Resources.Load<MeshDataAsset>("MeshDatas/tetrahedron");
		Host.Frames(1);
		Xunit.Assert.Equal(4, renderer.generatedMesh.vertexCount);
		Xunit.Assert.Equal(12, renderer.generatedMesh.GetTriangles(0).Length);
		Object.DestroyImmediate(renderer.gameObject);
	}
}
