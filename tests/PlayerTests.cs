using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class PlayerTests
{
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
		Host.Frames(1);
	}

	[Fact]
	public void KeysReachTheGameUntilAFullscreenMenuHoldsThemAndTheBuiltinKeysNameThem()
	{
		TestGame.NewGame();
		Input.SetKey(KeyCode.W, true);
		Host.Frames(2);
		Xunit.Assert.True(VFInput.moveForward.pressing);
		Input.SetKey(KeyCode.W, false);
		Host.Frames(2);
		Xunit.Assert.False(VFInput.moveForward.pressing);
		Press(KeyCode.Escape);
		Xunit.Assert.True(GameMain.isPaused);
		Input.SetKey(KeyCode.W, true);
		Host.Frames(2);
		Xunit.Assert.False(VFInput.moveForward.pressing);
		Input.SetKey(KeyCode.W, false);
		Xunit.Assert.Equal(new[] { "W", "Space", "B" }, new[] { "向前移动", "跳跃", "建造模式" }.Select(n => Configs.key.builtinKeys.First(k => k.name == n).key.ToString()));
	}

	static float Altitude(Player player)
	{
		return player.position.magnitude - player.planetData.realRadius;
	}

	[Fact]
	public void TheMechaStandsOnTheBirthPlanetWalksWhereTheCameraLooksJumpsAndTakesOffOnADoubleJump()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		Xunit.Assert.Same(GameMain.localPlanet, player.planetData);
		Xunit.Assert.InRange(Altitude(player), -0.5f, 0.5f);
		Vector3 start = player.position;
		Input.SetKey(KeyCode.W, true);
		Host.Frames(60);
		Xunit.Assert.True(player.animator.runSlow.weight + player.animator.runFast.weight > 0.9f);
		Input.SetKey(KeyCode.W, false);
		Vector3 moved = player.position - start;
		Xunit.Assert.InRange(moved.magnitude, 3f, 7f);
		Xunit.Assert.True(Vector3.Dot(moved, Camera.main.transform.forward) > 0f);
		Xunit.Assert.InRange(Altitude(player), -0.5f, 0.5f);
		Host.Frames(30);
		Press(KeyCode.Space);
		Host.Frames(8);
		Xunit.Assert.Equal(EMovementState.Walk, player.movementState);
		Xunit.Assert.True(Altitude(player) > 0.5f);
		Press(KeyCode.Space);
		Host.Frames(120);
		Xunit.Assert.Equal(EMovementState.Fly, player.movementState);
		Xunit.Assert.True(Altitude(player) > 10f);
		Xunit.Assert.True(player.animator.fly.weight > 0.9f);
	}

	[Fact]
	public void FuelInTheReactorRaisesCoreEnergyFasterThanTheCoreAloneUpToItsCap()
	{
		TestGame.NewGame();
		Mecha mecha = GameMain.mainPlayer.mecha;
		mecha.coreEnergy = mecha.coreEnergyCap - 2.5e6;
		Host.Frames(60);
		double coreOnly = mecha.coreEnergy - (mecha.coreEnergyCap - 2.5e6);
		mecha.reactorStorage.AddItem(1006, 10, false);
		double before = mecha.coreEnergy;
		Host.Frames(60);
		Xunit.Assert.InRange(coreOnly, 0.99 * mecha.corePowerGen, 1.01 * mecha.corePowerGen);
		Xunit.Assert.InRange(mecha.coreEnergy - before, 0.99 * (mecha.corePowerGen + mecha.reactorPowerGen), 1.01 * (mecha.corePowerGen + mecha.reactorPowerGen));
		Xunit.Assert.Equal(1006, mecha.reactorItemId);
		Xunit.Assert.Equal(9, mecha.reactorStorage.grids.Sum(g => g.count));
		Host.Frames(60);
		Xunit.Assert.Equal(mecha.coreEnergyCap, mecha.coreEnergy);
	}

	[Fact]
	public void NavigationToAnotherPlanetFliesUpSailsAndLeavesTheBirthPlanet()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		PlanetData birth = player.planetData;
		player.mecha.thrusterLevel = 2;
		PlanetData target = GameMain.localStar.planets.First(p => p != birth);
		double distance = (target.uPosition - player.uPosition).magnitude;
		player.navigation.Navigate(target.id, Vector3.up * target.realRadius);
		Host.Frames(600);
		Xunit.Assert.True(player.sailing);
		Xunit.Assert.Null(player.planetData);
		Xunit.Assert.Null(GameMain.localPlanet);
		Xunit.Assert.True(player.navigation.navigating);
		Xunit.Assert.True(player.navigation.absoluteDistToTarget < distance - 1000.0);
	}
}
