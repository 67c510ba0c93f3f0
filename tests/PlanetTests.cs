/*
 * Checks planet generation and the planet grid in the running game: one test starts a new game and
 * finds each theme algorithm among the birth star's planets, the other snaps points with a
 * planet's aux data and verifies they fall on grid cells.
 */
namespace Tests;

using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class PlanetTests
{
	[Fact]
	public void ANewGamesStarHasPlanetsMadeByTheAlgorithmOfTheirTheme()
	{
		Host.Start();
		GameDesc desc = new GameDesc();
		desc.SetForNewGame(1, 4242, 16, 1, 1f);
		DSPGame.StartGameSkipPrologue(desc);
		Host.Frames(20);
		Xunit.Assert.True(GameMain.isRunning);
		PlanetData birth = GameMain.localPlanet;
		Xunit.Assert.Equal(7, LDB.themes.Select(birth.theme).Algos[0]);
		// each of algorithms 5, 6 and 7 must be found among the star's planets, First throwing
		// otherwise; only 7 is expected to bring veins
		foreach (int algo in new int[] { 5, 6, 7 })
		{
			PlanetData planet = birth.star.planets.First(p => LDB.themes.Select(p.theme).Algos[0] == algo);
			Xunit.Assert.Equal("PlanetAlgorithm" + algo, PlanetModelingManager.Algorithm(planet).GetType().Name);
			Xunit.Assert.True(planet.factoryLoaded);
			Xunit.Assert.True(planet.data.heightData.Max() - planet.data.heightData.Min() > 100);
			Xunit.Assert.True(planet.factory.vegeCursor > 100);
			Xunit.Assert.Equal(algo == 7, planet.factory.veinCursor > 10 && planet.veinGroups.Length > 0);
		}
		UIRoot.instance.backToMainMenu = true;
		DSPGame.EndGame();
	}

	[Fact]
	public void ASnappedPointLiesOnThePlanetGrid()
	{
		PlanetData planet = new PlanetData();
		PlanetAuxData aux = new PlanetAuxData(planet);
		Vector3 snap = aux.Snap(new Vector3(31.7f, 120.3f, -150.9f), false, false);
		Xunit.Assert.True((aux.Snap(snap, false, false) - snap).magnitude < 0.001f);
		// latitude in units of 1000 a full turn, which must lie within 0.01 of a whole unit
		float lat = Mathf.Asin(snap.normalized.y) / 6.2831855f * 1000f;
		// cells per ring at this latitude, taken in bands of five units: lat 83 falls in band 16,
		// and the band's segment count is multiplied by five
		int cells = PlanetGrid.DetermineLongitudeSegmentCount(Mathf.FloorToInt(Mathf.Abs(Mathf.Round(lat)) / 5f), 200) * 5;
		float lng = Mathf.Atan2(snap.x, -snap.z) / 6.2831855f * cells;
		Xunit.Assert.True(Mathf.Abs(lat - Mathf.Round(lat)) < 0.01f && Mathf.Abs(lng - Mathf.Round(lng)) < 0.01f);

		Vector3[] snaps = new Vector3[100];
		int path = 0;
		int count = aux.SnapLineNonAlloc(snap, snap + new Vector3(6f, -1f, 2f), ref path, snaps);
		Xunit.Assert.True(count > 4);
		for (int i = 1; i < count; i++)
		{
			Xunit.Assert.InRange((snaps[i] - snaps[i - 1]).magnitude, 1.1f, 1.4f);
		}
	}
}
