/*
 * Plays the landing prologue from the main menu and also checks the skipped start. Both must leave
 * the mecha walking on the birth planet beside the capsule. The full run records each guide stage
 * the first time it appears, checks their order, and expects the game tick to stay at 0 until the
 * guide ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class PrologueTests
{
	static void AssertLandedBesideTheCapsule(GameData data)
	{
		Player player = data.mainPlayer;
		PlanetData planet = data.localPlanet;
		Xunit.Assert.Equal(data.galaxy.birthPlanetId, planet.id);
		Xunit.Assert.Equal(planet.id, player.planetId);
		Xunit.Assert.Equal(EMovementState.Walk, player.movementState);
		// Allows from 1 m below the modified ground to 3 m above the higher of the radius and the
		// ground.
		float ground = planet.data.QueryModifiedHeight(player.position);
		Xunit.Assert.InRange(player.position.magnitude, ground - 1f, Mathf.Max(planet.realRadius, ground) + 3f); // on the landing place, or on the ground below it or higher
		// First live vegetation entry with the capsule's proto id; the mecha must be within 3 m of
		// it.
		VegeData capsule = planet.factory.vegePool.First(v => v.id > 0 && v.protoId == GameScenarioLogic.SPACE_CAPSULE_VEGE_ID);
		Xunit.Assert.InRange((capsule.pos - player.position).magnitude, 0f, 3f);
	}

	[Fact]
	public void TheLandingPrologueFliesTheCapsuleDownOntoTheBirthPlanet()
	{
		Host.Start();
		TestGame.EndGame();
		Xunit.Assert.True(Host.Click("newGameButton"));
		Xunit.Assert.True(Host.Click("startButton"));
		// Waits up to 600 frames for the new game to start running.
		for (int i = 0; i < 600 && !GameMain.isRunning; i++)
			Host.Frames(1);
		GameData data = GameMain.data;
		Xunit.Assert.True(data.guideRunning);
		Xunit.Assert.NotNull(SpaceCapsule.instance);
		Xunit.Assert.Equal(EMovementState.Sail, data.mainPlayer.movementState);
		List<GuideMissionStandardMode.Stage> stages = new List<GuideMissionStandardMode.Stage>();
		// Runs at most 9000 frames and records each stage once, in the order it first appears.
		for (int i = 0; i < 9000 && data.guideRunning; i++)
		{
			GuideMissionStandardMode guide = (GuideMissionStandardMode)data.guideMission;
			if (!stages.Contains(guide.stage))
				stages.Add(guide.stage);
			Xunit.Assert.Equal(0L, GameMain.gameTick);
			Host.Frames(1);
		}
		Xunit.Assert.Equal(new[] { GuideMissionStandardMode.Stage.Curve, GuideMissionStandardMode.Stage.Drive, GuideMissionStandardMode.Stage.ArriveA, GuideMissionStandardMode.Stage.ArriveB, GuideMissionStandardMode.Stage.Land }, stages);
		Xunit.Assert.True(data.guideComplete);
		Xunit.Assert.Null(data.guideMission);
		Xunit.Assert.Null(SpaceCapsule.instance);
		Xunit.Assert.True(new[] { 2000001, 2000002, 2000003 }.All(GameMain.history.HasFeatureKey));
		AssertLandedBesideTheCapsule(data);
		Host.Frames(60);
		// Once the guide is over, ticks advance and advisor tip 4 is playing.
		Xunit.Assert.True(GameMain.gameTick > 0);
		Xunit.Assert.Equal(4, UIRoot.instance.uiGame.advisorTip.playingTip.ID);
	}

	[Fact]
	public void SkippingThePrologueLandsAtOnceBesideTheCapsule()
	{
		TestGame.NewGame();
		Xunit.Assert.True(GameMain.data.guideComplete);
		Xunit.Assert.Null(GameMain.data.guideMission);
		Xunit.Assert.Null(SpaceCapsule.instance);
		AssertLandedBesideTheCapsule(GameMain.data);
	}
}
