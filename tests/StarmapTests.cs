/*
 * Drives the running game through simulated key presses, mouse clicks, scrolling and frame steps,
 * then checks the starmap, globe view, planet detail, space guide, galaxy-select preview and sail
 * panel against values recomputed here from game data. The helpers at the top turn input into
 * held-for-a-frame events and read visible text back as lines from Host.Screen in the form "path:
 * text". Most tests start with TestGame.NewGame and step frames after each input so the UI can
 * update before its state or text is read. The tests share global game state and sit in the "game"
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class StarmapTests
{
	static void Press(KeyCode key)
	{
		// holds the key for exactly one frame, then releases it without stepping another frame, so
		// callers follow with Host.Frames for the release to register.
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
	}

	static void Click()
	{
		// unlike Press, steps one frame after the release too, so the button-up is processed
		// before the caller checks anything.
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
	}

	static string TextOf(string path)
	{
		// returns the first screen line containing the path, or null when none does.
		return Host.Screen().FirstOrDefault(l => l.Contains(path));
	}

	static bool OnScreen(Vector3 p)
	{
		// true only for points in front of the camera (z above 1) that fall inside a box kept 100
		// pixels in from the left, top and bottom, so hovering and clicking there is not clipped.
		return p.z > 1f && p.x > 100f && p.x < 1800f && p.y > 100f && p.y < 1000f;
	}

	[Fact]
	public void TheMapKeyOpensTheStarmapHoveringAStarGivesItsNameDistanceAndTravelTimeAndAClickViewsIt()
	{
		TestGame.NewGame();
		List<string> errors = new List<string>();
		// collects only exceptions logged while the starmap is open; the handler is removed before
		// the list is checked, so later tests' logs are not caught.
		Application.LogCallback log = (condition, stackTrace, type) =>
		{
			if (type == LogType.Exception)
				errors.Add(condition + stackTrace);
		};
		Application.logMessageReceived += log;
		UIStarmap starmap = UIRoot.instance.uiGame.starmap;
		Press(KeyCode.V);
		Host.Frames(60);
		Xunit.Assert.Equal(EViewMode.Starmap, UIGame.viewMode);
		Xunit.Assert.True(starmap.isFullOpened);
		Xunit.Assert.Same(GameMain.localPlanet, starmap.viewPlanet);
		// skips the first star UI and takes the first remaining star whose projected position
		// passes OnScreen.
		UIStarmapStar star = starmap.starUIs.Skip(1).First(s => OnScreen(starmap.screenCamera.WorldToScreenPoint(s.starObject.transform.localPosition)));
		Input.SetMousePosition(starmap.screenCamera.WorldToScreenPoint(star.starObject.transform.localPosition));
		Host.Frames(3);
		Xunit.Assert.Same(star, starmap.mouseHoverStar);
		Xunit.Assert.EndsWith("star(Clone)/name: " + star.star.displayName, TextOf("star(Clone)/name:"));
		// distance to the star's surface less 100 units, divided by the 2400000 units the
		// displayed "ly" figure is scaled by.
		double ly = ((star.star.uPosition - GameMain.mainPlayer.uPosition).magnitude - star.star.physicsRadius - 100.0) / 2400000.0;
		// with no engine to sail yet, the travel time names the drive engine needed: level 2 within a light year, 4 beyond
		Xunit.Assert.True(GameMain.mainPlayer.mecha.thrusterLevel < 2);
		Xunit.Assert.EndsWith(string.Format("{0} | Distance {1:0.00} ly | Requires Drive Engine Lv{2}", star.star.typeString, ly, ly < 1.0 ? 2 : 4), TextOf("cursor-view/text"));

		// a left click on the hovered star makes it the viewed star and opens the star detail with
		// its planets in the star's own order.
		Click();
		Host.Frames(30);
		Xunit.Assert.Same(star.star, starmap.viewStar);
		Xunit.Assert.EndsWith("starDetail/nameText: " + star.star.displayName, TextOf("starDetail/nameText"));
		Xunit.Assert.Equal(star.star.planets.Select(p => p.displayName), starmap.planetUIs.Select(p => p.planet.displayName));

		// with the warp drive, a planet of that star is as many seconds away as the warp speed takes, as the star is
		Mecha mecha = GameMain.mainPlayer.mecha;
		mecha.thrusterLevel = 3;
		Host.Frames(90);
		// each candidate is hovered for three frames in turn, and the first the map reports as
		// hovered is taken.
		UIStarmapPlanet planet = starmap.planetUIs.FirstOrDefault(p =>
		{
			Input.SetMousePosition(starmap.screenCamera.WorldToScreenPoint(p.planetRenderer.transform.localPosition));
			Host.Frames(3);
			return starmap.mouseHoverPlanet == p; // not one that the star hides
		});
		Xunit.Assert.NotNull(planet);
		double away = (planet.planet.uPosition - GameMain.mainPlayer.uPosition).magnitude - planet.planet.realRadius - 50.0;
		// warp time plus up to 20 seconds that shrink with altitude; on the surface (altitude 0)
		// the clamp gives 1 and adds 20s, at 800 or more it adds nothing, and 400 up adds 10.
		int seconds = (int)((float)(away / mecha.maxWarpSpeed) + Mathf.Clamp01((800f - (GameMain.mainPlayer.position.magnitude - GameMain.localPlanet.realRadius)) / 800f) * 20f);
		// under a minute prints as "45s"; 125 seconds prints as "2m 5s".
		Xunit.Assert.EndsWith(string.Format("Distance {0:0.00} ly | Fastest: {1}", away / 2400000.0, seconds < 60 ? seconds + "s" : seconds / 60 + "m " + seconds % 60 + "s"), TextOf("cursor-view/text"));

		// pressing the map key again closes the starmap and its star detail and returns to the
		// normal view.
		Press(KeyCode.V);
		Host.Frames(30);
		Application.logMessageReceived -= log;
		Xunit.Assert.Empty(errors);
		Xunit.Assert.False(starmap.active);
		Xunit.Assert.False(UIRoot.instance.uiGame.starDetail.active);
		Xunit.Assert.Equal(EViewMode.Normal, UIGame.viewMode);
	}

	[Fact]
	public void ThePlanetDetailListsTheBirthPlanetsVeinsKnownByTheObserveLevel()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		PlanetData birth = GameMain.data.galaxy.PlanetById(GameMain.data.galaxy.birthPlanetId);
		Press(KeyCode.M);
		Host.Frames(5);
		Xunit.Assert.True(ui.planetDetail.active);
		Xunit.Assert.Same(birth, ui.planetDetail.planet);
		// only entries with a positive refId are vein rows.
		List<UIResAmountEntry> veins = ui.planetDetail.entries.Where(e => e.refId > 0).ToList();
		// ids 1 to 6 are always listed, and ids 7 through 14 only where the birth planet has a
		// positive amount.
		int[] expected = Enumerable.Range(1, 6).Concat(Enumerable.Range(7, 8).Where(t => birth.veinAmounts[t] > 0)).ToArray();
		Xunit.Assert.Equal(expected, veins.Select(e => e.refId));
		string[] screen = Host.Screen();
		Xunit.Assert.All(expected, t => Xunit.Assert.Contains(screen, l => l.EndsWith("planetDetail/entries/entry(Clone)/labelText: " + LDB.items.Select(LDB.veins.Select(t).MiningItem).name)));
		// at observe level 0 every vein value reads "Unknown", and some entry says which
		// exploration level reveals them.
		Xunit.Assert.All(veins, e => Xunit.Assert.Equal("Unknown", e.valueString));
		Xunit.Assert.Contains(screen, l => l.EndsWith("planetDetail/entries/entry(Clone)/valueText: Needs Universe Exploration Lv1"));

		GameMain.history.universeObserveLevel = 1;
		Host.Frames(30);
		// level 1 reveals the amounts, formatted with thousands separators; id 7 is left out of
		// this check.
		Xunit.Assert.All(veins.Where(e => e.refId != 7), e => Xunit.Assert.Equal(birth.veinAmounts[e.refId].ToString("#,##0"), e.valueString.Trim()));
	}

	static Vector3 At(string name)
	{
		// position of the first active object with that name, used as a click target for buttons.
		return Engine.objects.First(o => o.name == name && o.activeInHierarchy).transform.position;
	}

	[Fact]
	public void TheStarmapsButtonsAtTheTopRightUnlockTheViewTurnItNorthAndQuit()
	{
		TestGame.NewGame();
		UIStarmap starmap = UIRoot.instance.uiGame.starmap;
		Press(KeyCode.V);
		Host.Frames(60);
		// each lock button toggles its flag off with one click.
		TestGame.ClickAt(At("lock-north-button"));
		Xunit.Assert.False(starmap.lockNorth);
		TestGame.ClickAt(At("lock-rotation-button"));
		Xunit.Assert.False(starmap.lockRotation);
		// the north button sets north while the pointer is on the gizmo that its camera draws behind the button
		starmap.viewTargetURotWanted = Quaternion.Euler(20f, 30f, 40f);
		TestGame.ClickAt(At("north-button"));
		// after the north button, the wanted roll is within two decimal places of zero, whatever
		// the 40 degrees set above.
		Xunit.Assert.Equal(0f, Mathf.DeltaAngle(0f, starmap.viewTargetURotWanted.eulerAngles.z), 2);
		// unlocking position drops the viewed planet and closes the planet detail.
		TestGame.ClickAt(At("lock-position-button"));
		Host.Frames(2);
		Xunit.Assert.Null(starmap.viewPlanet);
		Xunit.Assert.False(UIRoot.instance.uiGame.planetDetail.active);
		TestGame.ClickAt(At("quit-button"));
		Host.Frames(60);
		Xunit.Assert.False(starmap.active);
		Xunit.Assert.Equal(EViewMode.Normal, UIGame.viewMode);
	}

	[Fact]
	public void AGasGiantClickedInTheStarmapDetailsItsCollectablesWhoseIconsTipHowTheyAreCollected()
	{
		TestGame.NewGame();
		GameMain.history.universeObserveLevel = 2;
		UIGame ui = UIRoot.instance.uiGame;
		Press(KeyCode.V);
		Host.Frames(60);
		UIStarmapPlanet gas = ui.starmap.planetUIs.First(p => p.planet.type == EPlanetType.Gas);
		System.Func<Vector3> at = () => ui.starmap.screenCamera.WorldToScreenPoint(gas.planetRenderer.transform.localPosition);
		// the birth planet's view shows none of the other planets: the wheel draws back until the gas giant shows
		for (int i = 0; i < 12 && !OnScreen(at()); i++)
		{
			// each step scrolls out by 5 and waits 120 frames for the camera to settle, for at
			// most 12 steps.
			Input.SetScroll(-5f);
			Host.Frames(120);
		}
		TestGame.ClickAt(at());
		Host.Frames(60);
		Xunit.Assert.Same(gas.planet, ui.planetDetail.planet);
		// clicking the first collectable's icon raises the tip telling how it is gathered.
		TestGame.ClickAt(ui.planetDetail.entries[0].transform.Find("iconButton").position);
		Xunit.Assert.Contains(Host.Screen(), l => l.EndsWith("button-tip(Clone)/text: Collected by hand in orbit around the planet"));
	}

	static string Readout()
	{
		int latd, latf, logd, logf;
		bool north, south, west, east;
		Maths.GetLatitudeLongitude(GameMain.mainPlayer.position, out latd, out latf, out logd, out logf, out north, out south, out west, out east);
		// the screen splits this in two: the degrees part before "/" in positionText1 and the
		// minutes part in positionText2, so the tests rejoin them with "/".
		return string.Format("{0,2}° | {1,3}°/{2:00}′ | {3:00}′", latd, logd, latf, logf);
	}

	[Fact]
	public void TheGlobeKeyShowsThePlanetViewWhoseReadoutFollowsThePlayerAndWheelingOutOpensTheStarmap()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		Press(KeyCode.M);
		Host.Frames(120);
		Xunit.Assert.Equal(EViewMode.Globe, UIGame.viewMode);
		Xunit.Assert.True(UIGame.viewModeReady && GameCamera.instance.planetMode);
		// the globe camera sits at four planet radii from the centre, checked to one decimal
		// place.
		Xunit.Assert.Equal(GameMain.localPlanet.realRadius * 4f, GameCamera.main.transform.position.magnitude, 1);
		string readout = Readout();
		Xunit.Assert.Equal(readout, TextOf("positionText1:").Split(": ")[1] + "/" + TextOf("positionText2:").Split(": ")[1]);
		Xunit.Assert.EndsWith("planetNameText: " + GameMain.localPlanet.displayName, TextOf("planetNameText"));

		// turning the player's position 40 and 70 degrees about the centre must change the
		// readout, and the screen must follow within two frames.
		GameMain.mainPlayer.position = Quaternion.Euler(40f, 70f, 0f) * GameMain.mainPlayer.position;
		Host.Frames(2);
		Xunit.Assert.NotEqual(readout, Readout());
		Xunit.Assert.Equal(Readout(), TextOf("positionText1:").Split(": ")[1] + "/" + TextOf("positionText2:").Split(": ")[1]);
		UIMinimap3DControl minimap = ui.planetGlobe.minimapControl;
		Xunit.Assert.True(minimap.cam.enabled);
		// the minimap places the player dot at the position scaled by half over the radius, so a
		// surface point lands at radius 0.5.
		Xunit.Assert.Equal(GameMain.mainPlayer.position * (0.5f / GameMain.localPlanet.realRadius), minimap.playerDot.transform.localPosition);

		for (int i = 0; i < 6 && !ui.starmap.active; i++)
		{
			// up to six small scrolls out, three frames apart, until the globe hands over to the
			// starmap.
			Input.SetScroll(-3f);
			Host.Frames(3);
		}
		Xunit.Assert.True(ui.starmap.active);
		Xunit.Assert.False(ui.globemap.active || GameCamera.instance.planetMode);
	}

	// looks at the planet from above the player standing where the universe's direction dir points up
	static void GlobeAbove(Vector3 dir)
	{
		// the inverse rotation turns the universe direction into the planet's local frame, and the
		// player is set 0.2 above the surface.
		GameMain.mainPlayer.position = Quaternion.Inverse(GameMain.localPlanet.runtimeRotation) * dir * (GameMain.localPlanet.realRadius + 0.2f);
		Host.Frames(60);
		Press(KeyCode.M);
		Host.Frames(120);
	}

	static string[] Marks(string field)
	{
		// value parts of the space-guide entry lines for one field, in screen order.
		return Host.Screen().Where(l => l.Contains("spaceGuide/entry(Clone)/" + field + ": ")).Select(l => l.Split(": ")[1]).ToArray();
	}

	[Fact]
	public void TheSpaceGuideMarksTheLocalPlanetsAndAStarsPinKeepsItMarkedWithItsDistance()
	{
		TestGame.NewGame();
		GameData data = GameMain.data;
		GlobeAbove(Vector3.up);
		// the other planets of the system, less one that the star hides
		VectorLF3 eye = data.relativePos + Maths.QRotateLF(data.relativeRot, GameCamera.main.transform.position);
		System.Func<PlanetData, bool> behindStar = p =>
		{
			VectorLF3 dir = (p.uPosition - eye).normalized;
			VectorLF3 star = data.localStar.uPosition - eye;
			double along = star.x * dir.x + star.y * dir.y + star.z * dir.z;
			// projects the star's centre onto the ray toward the planet; it hides the planet when
			// it lies between the two and the ray passes within 1.05 times its padded radius.
			return along > 0.0 && along < (p.uPosition - eye).magnitude && (star - dir * along).magnitude < (data.localStar.physicsRadius + 2.5) * 1.05;
		};
		string[] planets = data.localStar.planets.Where(p => p != data.localPlanet && !behindStar(p)).Select(p => p.displayName).ToArray();
		// the guide's marks for these planets must appear in the same order as the star's planet
		// list, other marks ignored.
		Xunit.Assert.Equal(planets, Marks("name").Where(n => planets.Contains(n)).ToArray());
		Xunit.Assert.DoesNotContain(data.localPlanet.displayName, Marks("name"));
		Press(KeyCode.M);
		Host.Frames(120);

		GlobeAbove(Vector3.right);
		// the mouse over a star in the sky marks it; over its mark, the pin shows
		StarData star = null;
		Vector3 mark = Vector3.zero;
		foreach (StarData s in data.galaxy.stars.Skip(1))
		{
			// moves the star from universe coordinates into the local frame the main camera
			// renders before projecting it.
			mark = GameCamera.main.WorldToScreenPoint((Vector3)Maths.QInvRotateLF(data.relativeRot, s.uPosition - data.relativePos));
			if (OnScreen(mark))
			{
				Input.SetMousePosition(mark);
				Host.Frames(2);
				// hovering marks the star, and a star counts once clicking "pin" succeeds.
				if (Host.Click("pin"))
				{
					star = s;
					break;
				}
			}
		}
		Xunit.Assert.NotNull(star);
		// pinning sets a history feature key offset from the star's id.
		Xunit.Assert.True(data.history.HasFeatureKey(1010000 + star.id));
		// moving the mouse away from the mark leaves only the pin to keep the star in the guide.
		Input.SetMousePosition(new Vector3(960f, 540f, 0f));
		Host.Frames(2);
		Xunit.Assert.Contains(star.displayName, Marks("name"));
		// the distance entry matched by name index, in the form "value ly".
		string[] dist = Marks("dist")[System.Array.IndexOf(Marks("name"), star.displayName)].Split(' ');
		Xunit.Assert.Equal("ly", dist[1]);
		Xunit.Assert.Equal((star.uPosition - GameMain.mainPlayer.uPosition).magnitude / 2400000.0, double.Parse(dist[0], System.Globalization.CultureInfo.InvariantCulture), 0.011);
		Input.SetMousePosition(mark);
		Host.Frames(2);
		Xunit.Assert.True(Host.Click("pin"));
		// clicking the pin a second time clears the key.
		Xunit.Assert.False(data.history.HasFeatureKey(1010000 + star.id));
	}

	[Fact]
	public void TheGalaxyPreviewDrawsTheGalaxyOfTheSeedAndFollowsItsChanges()
	{
		Host.Start();
		// ends any running game so the menu's new-game button can be clicked.
		TestGame.EndGame();
		Xunit.Assert.True(Host.Click("newGameButton"));
		Host.Frames(2);
		UIGalaxySelect select = UIRoot.instance.galaxySelect;
		System.Func<GalaxyData, bool> drawn = galaxy =>
		{
			// starPool is a private field, read by reflection.
			System.Collections.IList pool = (System.Collections.IList)typeof(UIVirtualStarmap).GetField("starPool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(select.starmap);
			UIVirtualStarmap.StarNode[] stars = pool.Cast<UIVirtualStarmap.StarNode>().Where(n => n.active).ToArray();
			// drawn only when the count of active nodes equals the galaxy's star count and each
			// node's point sits at its star's position.
			return stars.Length == galaxy.starCount && stars.All(n => n.pointRenderer.gameObject.activeSelf && n.pointRenderer.transform.localPosition == (Vector3)galaxy.stars[n.starData.index].position);
		};
		Xunit.Assert.True(drawn(select.starmap.galaxyData));
		Xunit.Assert.Equal(select.gameDesc.galaxySeed, select.starmap.galaxyData.seed);
		Xunit.Assert.Contains(Host.Screen(), l => l.EndsWith("starmap/nameTextPrefab(Clone): Landing here | " + select.starmap.galaxyData.stars[0].displayName + "  G-type star"));
		// the per-node link counts are summed and halved, and the LineRenderers under the selector
		// must match that number.
		int lines = select.starmap.galaxyData.graphNodes.Sum(n => n.lines.Count) / 2;
		Xunit.Assert.True(lines > 0);
		Xunit.Assert.Equal(lines, select.GetComponentsInChildren<LineRenderer>().Length);

		// changing the seed and star count to 40 redraws the preview, compared with a galaxy
		// freshly generated from the same description.
		select.SetSeed(select.gameDesc.galaxySeed + 1, 40);
		Host.Frames(2);
		Xunit.Assert.Equal(40, select.starmap.galaxyData.starCount);
		Xunit.Assert.True(drawn(UniverseGen.CreateGalaxy(select.gameDesc)));
		Xunit.Assert.True(Host.Click("cancelButton"));
		Host.Frames(2);
		Xunit.Assert.False(select.starmap.active);
	}

	[Fact]
	public void TheSailPanelShowsSpeedAndTheTargetsDistanceWhileSailing()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		Xunit.Assert.False(UIRoot.instance.uiGame.sailPanel.active);
		player.mecha.thrusterLevel = 2;
		// a target away from the star, so that the star is not the body ahead
		PlanetData target = GameMain.localStar.planets.Where(p => p != player.planetData).OrderBy(p => Vector3.Dot(((Vector3)(p.uPosition - player.uPosition)).normalized, ((Vector3)(GameMain.localStar.uPosition - player.uPosition)).normalized)).First();
		player.navigation.Navigate(target.id, Vector3.up * target.realRadius);
		Host.Frames(600);
		Xunit.Assert.True(player.sailing && UIRoot.instance.uiGame.sailPanel.active);
		double speed = player.controller.actionSail.visual_uvel.magnitude;
		// speed rounds half up: 123.6 shows as 124.
		Xunit.Assert.EndsWith("speedValueText: " + ((int)(speed + 0.5)).ToString(), TextOf("speedValueText"));
		// heading for the target: its distance once aimed at it for two seconds, else the nearest body's
		double nearest = System.Math.Min(GameMain.localStar.planets.Min(p => (p.uPosition - player.uPosition).magnitude - p.realRadius), GameMain.galaxy.stars.Min(s => (s.uPosition - player.uPosition).magnitude - (s.viewRadius - 120f)));
		string label = TextOf("altLabelText").Split(": ")[1];
		// the label says which distance the panel shows, so the expected value is chosen from it.
		double distance = label.StartsWith("Target distance") ? (target.uPosition - player.uPosition).magnitude - target.realRadius : nearest;
		Xunit.Assert.Equal(distance < 10000.0 ? "m" : "AU", label.Split(" | ")[1]);
		// below 10000 the value is in m with no decimals, else in AU at 40000 units each, so 60000
		// shows as 1.50, checked to two places.
		Xunit.Assert.Equal(distance < 10000.0 ? distance : distance / 40000.0, double.Parse(TextOf("altValueText").Split(": ")[1], System.Globalization.CultureInfo.InvariantCulture), distance < 10000.0 ? 0 : 2);
	}
}
