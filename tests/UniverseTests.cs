/*
 * Checks that galaxy generation depends only on its seed, and that a running game moves its
 * planets. It also checks that the universe simulator places planets relative to the local one.
 * Galaxy builds a galaxy straight from a description without starting a game. The second test runs
 * a real game that skips the prologue and ends it afterwards.
 */
namespace Tests;

using UnityEngine;
using Xunit;

[Collection("game")]
public class UniverseTests
{
	static GalaxyData Galaxy(int seed)
	{
		GameDesc desc = new GameDesc();
		desc.SetForNewGame(1, seed, 16, 1, 1f);
		return UniverseGen.CreateGalaxy(desc);
	}

	/// <summary>
	/// Joins each star's name, type, x position and planet count, and each planet's type, orbit
	/// radius and z position, so comparing two strings compares all of these.
	/// </summary>
	static string Summary(GalaxyData galaxy)
	{
		string s = "";
		foreach (StarData star in galaxy.stars)
		{
			s += star.name + " " + star.type + " " + star.uPosition.x + " " + star.planetCount + ";";
			foreach (PlanetData planet in star.planets)
			{
				s += planet.type + " " + planet.orbitRadius + " " + planet.uPosition.z + ",";
			}
		}
		return s;
	}

	[Fact]
	public void TheSameSeedMakesTheSameGalaxyAndAnotherSeedAnother()
	{
		Xunit.Assert.Equal(Summary(Galaxy(1234)), Summary(Galaxy(1234)));
		Xunit.Assert.NotEqual(Summary(Galaxy(1234)), Summary(Galaxy(4321)));
	}

	[Fact]
	public void ARunningGameMovesItsPlanetsAndTheUniverseSimulatorFollowsTheLocalStar()
	{
		Host.Start();
		GameDesc desc = new GameDesc();
		desc.SetForNewGame(1, 77, 16, 1, 1f);
		DSPGame.StartGameSkipPrologue(desc);
		Host.Frames(20);
		Xunit.Assert.True(GameMain.isRunning);
		PlanetData planet = GameMain.localPlanet;
		VectorLF3 pos = planet.uPosition;
		Quaternion rot = planet.runtimeRotation;
		Host.Frames(60);
		Xunit.Assert.True((planet.uPosition - pos).magnitude > 1.0);
		Xunit.Assert.True(Quaternion.Angle(rot, planet.runtimeRotation) > 0.1f);
		Pose pose = planet.PredictPose(GameMain.gameTime);
		// The predicted position, scaled by 40000 and added to the star's position, must match the
		// planet's position to within 1.
		Xunit.Assert.True((planet.star.uPosition + (VectorLF3)pose.position * 40000.0 - planet.uPosition).magnitude < 1.0);

		UniverseSimulator universe = GameMain.universeSimulator;
		// The local planet's simulator sits at the origin, and every other planet is mapped
		// through VirtualMapping from its position relative to the local planet's rotation.
		Xunit.Assert.Equal(Vector3.zero, universe.FindPlanetSimulator(planet).transform.position);
		PlanetData other = planet.star.planets[0];
		VectorLF3 rel = Maths.QInvRotateLF(planet.runtimeRotation, other.uPosition - planet.uPosition);
		Vector3 expected;
		float scale;
		UniverseSimulator.VirtualMapping(rel.x, rel.y, rel.z, GameCamera.main.transform.position, out expected, out scale);
		Xunit.Assert.True((universe.FindPlanetSimulator(other).transform.position - expected).magnitude < 1f);
		Vector4 sunDir = Shader.GetGlobalVector("_Global_SunDir");
		Xunit.Assert.True(((Vector3)sunDir - planet.runtimeLocalSunDirection).magnitude < 0.001f);
		// Ends the game directly here rather than through TestGame.EndGame.
		UIRoot.instance.backToMainMenu = true;
		DSPGame.EndGame();
		Host.Frames(2);
	}
}
