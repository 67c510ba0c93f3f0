/*
 * Drives whole games through saving and loading: a factory and its interface choices surviving a
 * save and load, headers that are too old or cut short, autosave rotation and Continue's choice of
 * save, the save window's naming rules, the shipped demo save, and a damaged save in the load
 * window. Every test shares the "game" collection, so they run one at a time. Each test ends its
 * game through Dispose.
 */
namespace Tests;

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class SaveLoadTests : IDisposable
{
	public void Dispose()
	{
		TestGame.EndGame();
		// Loading a bad save leaves an error tip up, which would otherwise carry over into the
		// next test.
		UIFatalErrorTip.ClearError(); // the bad saves' errors
	}

	static Vector3 At(PlanetFactory factory, float x)
	{
		Vector3 up = new Vector3(1f, 0.2f, 0.3f).normalized;
		Vector3 east = Vector3.Cross(Vector3.up, up).normalized;
		// Normalizing keeps the point on the surface, 0.2 above the radius. Changing x slides it
		// along a fixed east direction, so steps of x put buildings side by side.
		return (up * 200f + east * x).normalized * (factory.planet.realRadius + 0.2f);
	}

	// Places a building as the build action does and finishes it as the drones do; the entity's id.
	static int Build(PlanetFactory factory, int protoId, Vector3 pos, int prevBelt = 0)
	{
		PrebuildData prebuild = default(PrebuildData);
		prebuild.protoId = (short)protoId;
		prebuild.pos = prebuild.pos2 = pos;
		prebuild.rot = prebuild.rot2 = Maths.SphericalRotation(pos, 90f);
		prebuild.refCount = 1;
		int prebuildId = factory.AddPrebuildDataWithComponents(prebuild);
		// Connects the previous belt to the new prebuild, named by its negated id, before it is
		// built, so the finished belts form one chain.
		if (prevBelt != 0)
			factory.WriteObjectConn(prevBelt, 0, true, -prebuildId, 1);
		int entityId = 0;
		// The onBuild handler is how the new entity's id is caught. It is removed right after so
		// it does not fire for later builds.
		Action<int> built = id => entityId = id;
		factory.onBuild += built;
		factory.BuildFinally(GameMain.mainPlayer, prebuildId);
		factory.onBuild -= built;
		return entityId;
	}

	static void WaitRunning()
	{
		// Waits up to 600 frames for a loaded game to be running and past tick 0.
		for (int i = 0; i < 600 && !(GameMain.isRunning && GameMain.gameTick > 0); i++)
			Host.Frames(1);
	}

	[Fact]
	public void AGameWithAFactoryAndItsUIChoicesSavedAndLoadedComesBackTheSameAndRunsOn()
	{
		TestGame.NewGame();
		Host.Frames(120); // the mecha comes down from the landing place to the ground under it
		PlanetFactory factory = GameMain.localPlanet.factory;
		int box = Build(factory, 2101, At(factory, 0f));
		factory.factoryStorage.storagePool[factory.entityPool[box].storageId].AddItem(1001, 30);
		int belt0 = Build(factory, 2001, At(factory, 4f));
		int belt1 = Build(factory, 2001, At(factory, 5f), belt0);
		int belt2 = Build(factory, 2001, At(factory, 6f), belt1);
		// An item goes onto the first belt so that, after loading, its arrival at the last belt
		// shows the chain still moves.
		Assert.True(factory.cargoTraffic.TryInsertItemAtHead(factory.entityPool[belt0].beltId, 1002));
		StationComponent collector = factory.transport.stationPool[factory.entityPool[Build(factory, 2103, At(factory, -30f))].stationId];
		collector.isCollector = true;
		collector.collectionIds = new int[] { 1120, 1121 };
		GameMain.history.UnlockTech(1001);
		GameMain.mainPlayer.controller.actionBuild.reformSize = 7;
		UIRoot.instance.uiGame.dfVeinOn = true;
		UIRoot.instance.uiGame.replicator.multipliers[5] = 10;
		GameMain.mainPlayer.package.AddItem(1001, 2);
		Assert.True(GameMain.mainPlayer.mecha.forge.AddTask(1, 2));
		string text = null;
		UIRoot.instance.uiGame.tutorialTip.PopupTutorialTip(11, 11, 0, ref text, true);
		Host.Frames(3);
		long tick = GameMain.gameTick;
		int entities = factory.entityCount;
		Vector3 position = GameMain.mainPlayer.position;
		// All the state set above must be in place when this save is written.
		Assert.True(GameSave.SaveCurrentGame("factory"));

		int mod = GameMain.localPlanet.data.GetModLevel(GameMain.localPlanet.data.QueryIndex(At(factory, 0f)));
		System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
		Application.LogCallback log = (condition, stackTrace, type) =>
		{
			if (type == LogType.Exception || type == LogType.Error)
				errors.Add(condition + "\n" + stackTrace);
		};
		// Any error or exception logged during the load fails the test.
		Application.logMessageReceived += log;
		DSPGame.StartGame("factory");
		WaitRunning();
		Application.logMessageReceived -= log;
		Assert.Empty(errors);
		// The load resumes at the saved tick, and one tick has run by the time WaitRunning
		// returns.
		Assert.Equal(tick + 1, GameMain.gameTick);
		Assert.InRange(Vector3.Angle(GameMain.mainPlayer.position, position), 0f, 1f); // where it was saved, to a degree, the planets standing as at its tick
		factory = GameMain.localPlanet.factory;
		Assert.Equal(entities, factory.entityCount);
		Assert.Equal(30, factory.factoryStorage.storagePool[factory.entityPool[box].storageId].GetItemCount(1001));
		collector = factory.transport.stationPool[collector.id];
		Assert.True(collector.isCollector);
		Assert.Equal(new int[] { 1120, 1121 }, collector.collectionIds);
		Assert.True(GameMain.history.TechUnlocked(1001));
		Assert.Equal(mod, GameMain.localPlanet.data.GetModLevel(GameMain.localPlanet.data.QueryIndex(At(factory, 0f))));
		int[] ids = new int[16];
		// The physics colliders are rebuilt, with the box as the only entity within 1 of its spot.
		Assert.Equal(1, GameMain.localPlanet.physics.nearColliderLogic.GetEntitiesInAreaNonAlloc(At(factory, 0f), 1f, ids));
		Assert.Equal(box, ids[0]);
		Assert.True(factory.entityPool[box].modelId > 0);
		Assert.Equal(GameMain.localPlanet.id, GameMain.mainPlayer.planetId);
		Assert.Equal(7, GameMain.mainPlayer.controller.actionBuild.reformSize);
		Assert.True(UIRoot.instance.uiGame.dfVeinOn);
		Assert.Equal(10, UIRoot.instance.uiGame.replicator.multipliers[5]);
		Assert.Equal(2, GameMain.mainPlayer.mecha.forge.tasks[0].count); // the forge's task, its inputs already taken
		Assert.Contains(UIRoot.instance.uiGame.tutorialTip.entryShowed, entry => entry.tutorialId == 11);
		Host.Frames(60);
		// After 60 frames, the item put on the first belt is at the rear of the third.
		Assert.Equal(1002, factory.cargoTraffic.GetItemIdAtRear(factory.entityPool[belt2].beltId));
	}

	[Fact]
	public void ASaveOfAnOlderHeaderOrCutShortFailsWithoutStarting()
	{
		Host.Start();
		Directory.CreateDirectory(GameConfig.gameSaveFolder);
		// "older" writes 6 characters + 8 + 4 = 18 bytes, exactly the size it claims, under
		// version 3. "short" claims 100 bytes but holds the same 18, under version 4.
		foreach ((string name, int version, long size) in new[] { ("older", 3, 18L), ("short", 4, 100L) })
		{
			using (BinaryWriter w = new BinaryWriter(File.Create(GameConfig.gameSaveFolder + name + GameSave.saveExt)))
			{
				w.Write("VFSAVE".ToCharArray());
				w.Write(size);
				w.Write(version);
			}
			DSPGame.StartGame(name);
			Host.Frames(10);
			// Each bad save has to stop before the game starts, open exactly one message box, and
			// lead back to the main menu once that box is dismissed.
			Assert.False(GameMain.isRunning);
			Assert.Single(UIMessageBox.opened);
			Assert.True(Host.Click("messageButton1"));
			Host.Frames(2);
			Assert.True(UIRoot.instance.uiMainMenu.active);
		}
	}

	[Fact]
	public void AutosavesRotateAndContinueTakesTheLastExitOverTheAutosave()
	{
		TestGame.NewGame();
		foreach (string file in Directory.GetFiles(GameConfig.gameSaveFolder))
			File.Delete(file);
		int autoSaveTime = UIAutoSave.autoSaveTime;
		// An autosave time of 1 makes saves come one after another. 60 × 4 + 2 frames leaves time
		// for four of them, and the old setting is put back afterwards.
		UIAutoSave.autoSaveTime = 1;
		Host.Frames(60 * 4 + 2);
		UIAutoSave.autoSaveTime = autoSaveTime;
		long[] ticks = Enumerable.Range(0, 4).Select(i => GameSave.ReadHeader("_autosave_" + i, false).gameTick).ToArray();
		// _autosave_0 is the newest. Each older slot is 60 ticks behind the one before it, so the
		// saves rotate.
		Assert.Equal(new[] { ticks[3] + 180, ticks[3] + 120, ticks[3] + 60, ticks[3] }, ticks);
		Assert.False(File.Exists(GameConfig.gameSaveFolder + GameSave.AutoSaveTmp + GameSave.saveExt));

		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		// Leaving from the Escape menu writes the last-exit save.
		Assert.True(Host.Click("button5"));
		Host.Frames(5);
		long lastExit = GameSave.ReadHeader(GameSave.LastExit, false).gameTick;
		Assert.True(lastExit > ticks[0]);
		Assert.True(Host.Click("continueButton"));
		WaitRunning();
		Assert.Equal(GameSave.LastExit, GameMain.gameName);
		// Continue picks the last-exit save and resumes one tick past it.
		Assert.Equal(lastExit + 1, GameMain.gameTick);
		File.Delete(GameConfig.gameSaveFolder + GameSave.LastExit + GameSave.saveExt);
		UIRoot.instance.backToMainMenu = true;
		// With the last-exit save deleted and this flag set while the game ends, no new last-exit
		// save is written. Continue then has to fall back to the newest autosave.
		GameSave.dontSaveToLastExit = true;
		DSPGame.EndGame();
		GameSave.dontSaveToLastExit = false;
		Host.Frames(5);
		Assert.True(Host.Click("continueButton"));
		WaitRunning();
		Assert.Equal(GameSave.AutoSave0, GameMain.gameName);
	}

	static void Esc()
	{
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		Host.Frames(2);
	}

	[Fact]
	public void TheSaveWindowRefusesAnEmptyNameAndSavesUnderATypedOneWhichTheLoadWindowListsAndLoads()
	{
		TestGame.NewGame();
		foreach (string file in Directory.GetFiles(GameConfig.gameSaveFolder))
			File.Delete(file);
		Esc();
		Assert.True(Host.Click("button2"));
		Host.Frames(1);
		Assert.True(UIRoot.instance.saveGameWindow.active);
		Host.Click("save-button");
		// Saving with an empty name writes no file.
		Assert.Empty(Directory.GetFiles(GameConfig.gameSaveFolder));
		Vector3 field = UIRoot.instance.saveGameWindow.transform.Find("name-input").position;
		foreach (string typed in new[] { "alpha", "basex\b" }) // a click selects the field's text, which the first key replaces; Backspace takes one off
		{
			TestGame.ClickAt(field);
			foreach (char c in typed)
			{
				Input.SetKey(KeyCode.Backspace, c == '\b');
				Input.TypeText(c == '\b' ? "" : c.ToString());
				Host.Frames(1);
				Input.SetKey(KeyCode.Backspace, false);
			}
			Input.SetKey(KeyCode.Return, true);
			Host.Frames(1);
			Input.SetKey(KeyCode.Return, false);
		}
		// "alpha" is replaced when the field is clicked again. "basex" then loses its last letter
		// to Backspace, leaving "base".
		Assert.Contains("UI Root/saveGameWindow/name-input/text: base", Host.Screen());
		Assert.True(Host.Click("save-button"));
		Assert.True(GameSave.SaveExist("base"));
		Assert.Equal("base", GameMain.gameName);
		Assert.True(Host.Click("messageButton1"));
		Host.Frames(2);
		Assert.False(UIRoot.instance.saveGameWindow.active);
		long tick = GameSave.ReadHeader("base", false).gameTick;

		Esc();
		Assert.True(Host.Click("button3"));
		Host.Frames(1);
		Assert.True(Host.Click("entry(Clone)"));
		Host.Frames(1);
		// The detail shows the save's tick divided by 60 in the seconds place. For example, tick
		// 150 shows as 00:00:02.
		Assert.Equal("00:00:" + (tick / 60).ToString("00"), Host.Screen().First(line => line.Contains("loadGameWindow/detail/prop2")).Split(": ")[1]);
		Assert.True(Host.Click("load-button"));
		// The second message button confirms leaving the running game for the chosen save.
		Assert.True(Host.Click("messageButton2"));
		WaitRunning();
		Assert.Equal("base", GameMain.gameName);
		Assert.Equal(tick + 1, GameMain.gameTick);

		// a name typed with a space after it is that of the save it trims to, which the save button asks before overwriting
		Assert.True(GameSave.SaveCurrentGame("other"));
		Esc();
		Assert.True(Host.Click("button2"));
		Host.Frames(1);
		TestGame.ClickAt(field);
		Input.TypeText("other ");
		Host.Frames(1);
		Input.SetKey(KeyCode.Return, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Return, false);
		Assert.True(Host.Click("save-button"));
		// The prompt names the trimmed save, "other".
		Assert.Contains(Host.Screen(), line => line.EndsWith("Overwrite the save \"other\"?"));
		Assert.True(Host.Click("messageButton1"));
	}

	[Fact]
	public void TheMainMenusDemoLoadsTheShippedSaveWhoseAssemblerWorksOn()
	{
		Host.Start();
		// Host.Start may leave a game running. It is ended first so the main menu's demo button is
		// reachable.
		if (DSPGame.Game != null)
			this.Dispose();
		Assert.True(Host.Click("demoButton"));
		WaitRunning();
		PlanetFactory factory = GameMain.localPlanet.factory;
		int assembler = Enumerable.Range(1, factory.entityCursor - 1).First(i => factory.entityPool[i].assemblerId > 0);
		int produced = factory.factorySystem.assemblerPool[factory.entityPool[assembler].assemblerId].produced[0];
		Vector3 position = GameMain.mainPlayer.position;
		Host.Frames(120);
		// The assembler keeps producing after the demo loads, and its animation state is 1.
		Assert.True(factory.factorySystem.assemblerPool[factory.entityPool[assembler].assemblerId].produced[0] > produced);
		Assert.Equal(1u, factory.entityAnimPool[assembler].state);
		Assert.True((GameMain.mainPlayer.position - factory.entityPool[assembler].pos).magnitude < 20f); // the mecha stands by the factory, on the ground
		// Over those 120 frames the mecha has not moved.
		Assert.Equal(position, GameMain.mainPlayer.position);
	}

	[Fact]
	public void TheLoadWindowSaysASaveIsDamaged()
	{
		Host.Start();
		if (DSPGame.Game != null)
			this.Dispose();
		Directory.CreateDirectory(GameConfig.gameSaveFolder);
		foreach (string file in Directory.GetFiles(GameConfig.gameSaveFolder))
			File.Delete(file);
		// Three bytes cannot hold a save header.
		File.WriteAllBytes(GameConfig.gameSaveFolder + "broken" + GameSave.saveExt, new byte[] { 1, 2, 3 });
		Assert.True(Host.Click("loadGameButton"));
		Host.Frames(1);
		TestGame.ClickAt(Engine.objects.Single(o => o.name == "entry(Clone)" && o.activeInHierarchy).transform.position);
		// Selecting the entry shows the damaged-save text in the load window's detail.
		Assert.Equal("loadGameWindow/detail/corrupt: This save is damaged and cannot be loaded", Host.Screen().Single(line => line.Contains("/corrupt")).Substring("UI Root/".Length));
		Assert.True(Host.Click("cancel-button"));
	}
}
