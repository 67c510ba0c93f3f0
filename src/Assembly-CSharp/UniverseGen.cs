/*
 * Builds a whole galaxy from a game description: the same seed and star count give the same
 * result, because every draw comes from seeded generators in a fixed order. CreateGalaxy draws
 * star positions, then a seed and type per star, builds each star, then all planets, fills the
 * star slots of the pose table, links nearby stars into a graph and updates poses. Adding or
 * reordering any draw on the shared generator shifts every later star. Star ids start at 1, and
 * planet ids are the star id times 100 plus the planet number.
 */
using System;
using System.Text;
using UnityEngine;

public static class UniverseGen
{
	public static GalaxyData CreateGalaxy(GameDesc gameDesc)
	{
		int galaxySeed = gameDesc.galaxySeed;
		int num = gameDesc.starCount;
		// A count below 1 is raised to 1, so the birth star at index 0 always exists.
		if (num < 1)
		{
			num = 1;
		}
		System.Random random = new System.Random(galaxySeed);
		GalaxyData galaxyData = new GalaxyData();
		galaxyData.seed = galaxySeed;
		galaxyData.starCount = num;
		galaxyData.stars = new StarData[num];
		// Sized so that slot id*100 for each star and id*100+number for its planets fit; 10 stars
		// give 1100 slots, the last star using 1000 and its planets at most 1006.
		galaxyData.astroPoses = new AstroPose[(num + 1) * 100];
		// Positions are drawn on the shared generator before any star seed, and index 0 stays at
		// the origin.
		VectorLF3[] array = UniverseGen.GenerateStarPositions(random, num);
		for (int i = 0; i < num; i++)
		{
			int seed = random.Next();
			EStarType type = EStarType.MainSeqStar;
			// With at least 8 stars the last is a black hole and the one before it a neutron star;
			// the first star is always main sequence. Other stars take one extra draw: below 0.06
			// a white dwarf, 0.06 to 0.14 a giant, otherwise main sequence.
			if (i > 0 && num >= 8 && i == num - 1)
			{
				type = EStarType.BlackHole;
			}
			else if (i > 0 && num >= 8 && i == num - 2)
			{
				type = EStarType.NeutronStar;
			}
			else if (i > 0)
			{
				double num2 = random.NextDouble();
				if (num2 < 0.06)
				{
					type = EStarType.WhiteDwarf;
				}
				else if (num2 < 0.14)
				{
					type = EStarType.GiantStar;
				}
			}
			// The star at index i gets id i+1.
			galaxyData.stars[i] = UniverseGen.CreateStar(galaxyData, array[i], i + 1, seed, type);
		}
		// Planets are made only after all stars exist, each from its own star seed, so this loop
		// takes no draws from the shared generator.
		for (int j = 0; j < num; j++)
		{
			UniverseGen.CreatePlanets(galaxyData, galaxyData.stars[j]);
		}
		galaxyData.birthStarId = 1;
		// The birth planet is the second planet of star 1, which always gets four planets, the
		// second of them an ocean world.
		galaxyData.birthPlanetId = galaxyData.stars[0].planets[1].id;
		for (int k = 0; k < num; k++)
		{
			StarData starData = galaxyData.stars[k];
			int num3 = starData.id * 100;
			galaxyData.astroPoses[num3].uPos = starData.uPosition;
			galaxyData.astroPoses[num3].uPosNext = starData.uPosition;
			galaxyData.astroPoses[num3].uRot = Quaternion.identity;
			galaxyData.astroPoses[num3].uRotNext = Quaternion.identity;
			galaxyData.astroPoses[num3].uRadius = starData.physicsRadius;
		}
		galaxyData.graphNodes = new StarGraphNode[num];
		for (int m = 0; m < num; m++)
		{
			galaxyData.graphNodes[m] = new StarGraphNode(m);
			for (int n = 0; n < m; n++)
			{
				// Stars closer than 6 position units (before the uPosition scaling) are linked
				// both ways; each pair is checked once because n stays below m.
				if ((galaxyData.stars[m].position - galaxyData.stars[n].position).magnitude < 6.0)
				{
					galaxyData.graphNodes[m].lines.Add(galaxyData.graphNodes[n]);
					galaxyData.graphNodes[n].lines.Add(galaxyData.graphNodes[m]);
				}
			}
		}
		galaxyData.UpdatePoses(0.0);
		return galaxyData;
	}

	/// <summary>
	/// Spreads stars in a flattened sphere whose radius grows with the count: 64 stars give 4+3*8 =
	/// 28, with heights squeezed to 0.3 of that. A candidate is redrawn if it lies outside the
	/// radius, within 2 of the origin or within 2 of an earlier star; after 64 failed tries the
	/// last candidate is kept anyway.
	/// </summary>
	private static VectorLF3[] GenerateStarPositions(System.Random rand, int count)
	{
		VectorLF3[] array = new VectorLF3[count];
		double num = 4.0 + Math.Sqrt((double)count) * 3.0;
		for (int i = 1; i < count; i++)
		{
			VectorLF3 vectorLF = VectorLF3.zero;
			for (int j = 0; j < 64; j++)
			{
				vectorLF = new VectorLF3((rand.NextDouble() * 2.0 - 1.0) * num, (rand.NextDouble() * 2.0 - 1.0) * num * 0.3, (rand.NextDouble() * 2.0 - 1.0) * num);
				bool flag = vectorLF.magnitude > num || vectorLF.magnitude < 2.0;
				for (int k = 0; k < i && !flag; k++)
				{
					flag = (vectorLF - array[k]).magnitude < 2.0;
				}
				if (!flag)
				{
					break;
				}
			}
			array[i] = vectorLF;
		}
		return array;
	}

	/// <summary>
	/// Fills a star from its own seeded generator, so its values do not depend on draws elsewhere.
	/// The name is drawn first, then one value that sets the mass, then type-specific draws; the
	/// later fields derive from mass, temperature and luminosity.
	/// </summary>
	private static StarData CreateStar(GalaxyData galaxy, VectorLF3 pos, int id, int seed, EStarType type)
	{
		System.Random random = new System.Random(seed);
		StarData starData = new StarData();
		starData.galaxy = galaxy;
		starData.index = id - 1;
		starData.id = id;
		starData.seed = seed;
		starData.type = type;
		starData.position = pos;
		// The universe position is the map position scaled by 2400000.
		starData.uPosition = pos * 2400000.0;
		starData.name = UniverseGen.RandomName(random);
		double num = random.NextDouble();
		if (type == EStarType.GiantStar)
		{
			starData.mass = 1f + (float)num * 2f;
			starData.temperature = 3400f + (float)random.NextDouble() * 1600f;
			starData.radius = 10f + (float)random.NextDouble() * 15f;
			starData.luminosity = starData.radius * starData.radius * Mathf.Pow(starData.temperature / 5778f, 4f);
		}
		else if (type == EStarType.WhiteDwarf)
		{
			starData.mass = 0.6f + (float)num * 0.6f;
			starData.temperature = 8000f + (float)random.NextDouble() * 22000f;
			starData.radius = 0.2f;
			starData.luminosity = 0.1f + (float)random.NextDouble() * 0.2f;
		}
		else if (type == EStarType.NeutronStar)
		{
			starData.mass = 1.4f + (float)num * 0.6f;
			starData.temperature = 600000f;
			starData.radius = 0.1f;
			starData.luminosity = 0.1f;
		}
		else if (type == EStarType.BlackHole)
		{
			starData.mass = 5f + (float)num * 15f;
			starData.temperature = 0f;
			starData.radius = 0.15f;
			starData.luminosity = 0.01f;
		}
		else if (id == 1)
		{
			// Star 1 is always main sequence and gets these fixed values whatever was drawn.
			starData.mass = 1f;
			starData.temperature = 5778f;
			starData.radius = 1f;
			starData.luminosity = 1f;
		}
		else
		{
			// The sixth power skews mass toward the low end of 0.3 to 8.0: a draw of 0.5 gives 0.3
			// + 0.0156*7.7, about 0.42.
			starData.mass = (float)(0.3 + Math.Pow(num, 6.0) * 7.7);
			starData.temperature = 5778f * Mathf.Pow(starData.mass, 0.55f);
			starData.radius = Mathf.Pow(starData.mass, 0.74f);
			starData.luminosity = Mathf.Pow(starData.mass, 3.5f);
		}
		// Lifetime falls steeply with mass: mass 1 gives 10000, and mass 4 gives 10000/32 = 312.5.
		starData.lifetime = 10000f * Mathf.Pow(starData.mass, -2.5f);
		starData.age = (float)random.NextDouble();
		if (type == EStarType.MainSeqStar || type == EStarType.GiantStar)
		{
			float temperature = starData.temperature;
			// Spectral class by temperature thresholds; 5778 falls between 5200 and 6000, so G.
			starData.spectr = ((temperature < 3700f) ? ESpectrType.M : ((temperature < 5200f) ? ESpectrType.K : ((temperature < 6000f) ? ESpectrType.G : ((temperature < 7500f) ? ESpectrType.F : ((temperature < 10000f) ? ESpectrType.A : ((temperature < 30000f) ? ESpectrType.B : ESpectrType.O))))));
		}
		else
		{
			// White dwarfs, neutron stars and black holes all get class X.
			starData.spectr = ESpectrType.X;
		}
		// Temperature is floored at 1000 before the logarithm so a black hole's 0 stays finite;
		// 5778 gives about (3.762-3.7)*4 = 0.25, and a black hole gives -2.8.
		starData.classFactor = (float)(Math.Log10((double)Mathf.Max(starData.temperature, 1000f)) - 3.7) * 4f;
		// Maps log temperature from 3.4 to 4.6 onto 0 to 1: 5778 gives about 0.30, and a black
		// hole clamps to 0.
		starData.color = Mathf.Clamp01((float)(Math.Log10((double)Mathf.Max(starData.temperature, 1000f)) - 3.4) / 1.2f);
		starData.habitableRadius = Mathf.Sqrt(starData.luminosity);
		// Grows with distance from the origin up to 32 units: 0.6 at the origin, 4.2 at 32 or
		// beyond.
		starData.resourceCoef = Mathf.Pow(7f, Mathf.Min(1f, (float)(pos.magnitude / 32.0))) * 0.6f;
		// Scales planet orbits; mass 1 gives 1, and the result is held between 0.6 and 2.2.
		starData.orbitScaler = Mathf.Clamp(Mathf.Pow(starData.mass, 0.3f), 0.6f, 2.2f);
		starData.dysonRadius = Mathf.Max(0.1f, starData.habitableRadius * 0.3f);
		if (type == EStarType.GiantStar)
		{
			starData.typeString = "红巨星".Translate();
		}
		else if (type == EStarType.WhiteDwarf)
		{
			starData.typeString = "白矮星".Translate();
		}
		else if (type == EStarType.NeutronStar)
		{
			starData.typeString = "中子星".Translate();
		}
		else if (type == EStarType.BlackHole)
		{
			starData.typeString = "黑洞".Translate();
		}
		else
		{
			// Main-sequence stars build the translation key from the spectral letter plus a fixed
			// suffix, so each letter needs its own entry.
			starData.typeString = (starData.spectr.ToString() + "型恒星").Translate();
		}
		return starData;
	}

	/// <summary>
	/// Creates a star's planets from a generator seeded with the star seed. It needs CreateStar to
	/// have set mass, luminosity, habitable radius and orbit scaler first. Star 1 gets four planets
	/// in fixed orbit slots with fixed types; other stars pick slots and types from draws. Some
	/// branches take extra draws, so changing one shifts all later planets of that star.
	/// </summary>
	private static void CreatePlanets(GalaxyData galaxy, StarData star)
	{
		System.Random random = new System.Random(star.seed);
		int num;
		if (star.id == 1)
		{
			num = 4;
		}
		else if (star.type == EStarType.BlackHole || star.type == EStarType.NeutronStar)
		{
			// Black holes and neutron stars get 1 or 2 planets, and other stars get 1 to 6.
			num = 1 + random.Next(2);
		}
		else
		{
			num = 1 + random.Next(6);
		}
		star.planetCount = num;
		star.planets = new PlanetData[num];
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			PlanetData planetData = new PlanetData();
			planetData.galaxy = galaxy;
			planetData.star = star;
			planetData.index = i;
			planetData.number = i + 1;
			// For example, the second planet of star 3 gets id 302.
			planetData.id = star.id * 100 + i + 1;
			planetData.seed = random.Next();
			planetData.name = star.name + " " + NameGen.roman[i + 1];
			if (star.id == 1)
			{
				num2 = UniverseGen.birthOrbits[i];
			}
			else
			{
				// Other stars start at slot 0 or 1 and step out by 1 or 2 per planet, so no two
				// planets share a slot.
				num2 += ((i == 0) ? random.Next(2) : (1 + random.Next(2)));
			}
			// The slot is clamped to the last of the 18 radii; star 1 uses slots 0, 2, 4 and 7,
			// giving radii 0.4, 1, 1.9 and 4.3 times its orbit scaler of 1.
			planetData.orbitRadius = UniverseGen.orbitRadii[Math.Min(num2, UniverseGen.orbitRadii.Length - 1)] * star.orbitScaler;
			planetData.orbitInclination = (float)(random.NextDouble() * 2.0 - 1.0) * ((star.id == 1) ? 3f : 12f);
			planetData.orbitLongitude = (float)random.NextDouble() * 360f;
			planetData.orbitPhase = (float)random.NextDouble() * 360f;
			planetData.obliquity = (float)(random.NextDouble() * 2.0 - 1.0) * 25f;
			planetData.rotationPhase = (float)random.NextDouble() * 360f;
			planetData.rotationPeriod = 300.0 + random.NextDouble() * 1500.0;
			// The period grows with orbit radius to the power 1.5 and falls with the square root
			// of star mass.
			planetData.orbitalPeriod = Math.Sqrt(39.47841760435743 * Math.Pow((double)planetData.orbitRadius, 3.0) / (1.3538551990520382E-06 * (double)star.mass));
			planetData.sunDistance = planetData.orbitRadius;
			planetData.mod_x = random.NextDouble() * 2.0 + 1.0;
			planetData.mod_y = random.NextDouble() * 2.0 + 1.0;
			// Orbit radius relative to the habitable radius, which is floored at 0.01 so it is
			// never divided by zero; habitable radius 1 and orbit 1.9 give 1.9, so desert or ice.
			float num3 = planetData.orbitRadius / Mathf.Max(star.habitableRadius, 0.01f);
			if (star.id == 1)
			{
				planetData.type = UniverseGen.birthTypes[i];
			}
			else if (num3 < 0.6f)
			{
				planetData.type = EPlanetType.Vocano;
			}
			else if (num3 < 1.4f)
			{
				planetData.type = ((random.NextDouble() < 0.4) ? EPlanetType.Ocean : EPlanetType.Desert);
			}
			else if (num3 < 3f)
			{
				planetData.type = ((random.NextDouble() < 0.5) ? EPlanetType.Desert : EPlanetType.Ice);
			}
			else
			{
				planetData.type = ((random.NextDouble() < 0.5) ? EPlanetType.Gas : EPlanetType.Ice);
			}
			// themeByType is indexed by the planet type's integer value, so type values must stay
			// within its six entries.
			planetData.theme = UniverseGen.themeByType[(int)planetData.type];
			star.systemRadius = Mathf.Max(star.systemRadius, planetData.orbitRadius);
			ThemeProto themeProto = LDB.themes.Select(planetData.theme);
			planetData.gasItems = themeProto.GasItems;
			planetData.gasSpeeds = new float[themeProto.GasSpeeds.Length];
			// A second generator from the planet seed scales each gas speed by 0.8 to 1.2 without
			// using the star's draws.
			System.Random random2 = new System.Random(planetData.seed);
			for (int j = 0; j < themeProto.GasSpeeds.Length; j++)
			{
				planetData.gasSpeeds[j] = themeProto.GasSpeeds[j] * (float)(0.8 + random2.NextDouble() * 0.4);
			}
			if (planetData.type == EPlanetType.Gas)
			{
				planetData.radius = 80f;
				planetData.scale = 10f;
				planetData.precision = 64;
			}
			else
			{
				planetData.radius = 200f;
				planetData.scale = 1f;
				planetData.precision = 200;
				// Only non-gas planets draw wind strength and ion height, so gas giants take two
				// fewer draws.
				planetData.windStrength = 0.5f + (float)random.NextDouble();
				planetData.ionHeight = 60f + (float)random.NextDouble() * 30f;
			}
			planetData.waterItemId = ((planetData.type == EPlanetType.Ocean) ? 1000 : 0);
			// Light falls with distance squared and is then softened by the 0.6 power: luminosity
			// 1 at distance 2 gives 0.25^0.6, about 0.44.
			planetData.luminosity = Mathf.Pow(star.luminosity / (planetData.sunDistance * planetData.sunDistance), 0.6f);
			planetData.typeString = UniverseGen.typeNames[(int)planetData.type].Translate();
			planetData.singularityString = "";
			// Tilts by the inclination about the forward axis, then turns by the longitude about
			// the up axis.
			planetData.runtimeOrbitRotation = Quaternion.AngleAxis(planetData.orbitLongitude, Vector3.up) * Quaternion.AngleAxis(planetData.orbitInclination, Vector3.forward);
			star.planets[i] = planetData;
		}
	}

	/// <summary>
	/// Joins 2 or 3 syllables, each a consonant and a vowel from the tables below, and upper-cases
	/// the first letter, so k+a then th+or gives Kathor; names are not checked for uniqueness.
	/// </summary>
	private static string RandomName(System.Random random)
	{
		StringBuilder stringBuilder = new StringBuilder();
		int num = 2 + random.Next(2);
		for (int i = 0; i < num; i++)
		{
			stringBuilder.Append(UniverseGen.consonants[random.Next(UniverseGen.consonants.Length)]);
			stringBuilder.Append(UniverseGen.vowels[random.Next(UniverseGen.vowels.Length)]);
		}
		stringBuilder[0] = char.ToUpperInvariant(stringBuilder[0]);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Orbit radius for each of the 18 slots, from the innermost outward.
	/// </summary>
	private static readonly float[] orbitRadii = new float[]
	{
		0.4f, 0.7f, 1f, 1.4f, 1.9f, 2.5f, 3.3f, 4.3f, 5.5f, 7f,
		9f, 11f, 13.5f, 16f, 19f, 23f, 27f, 32f
	};

	/// <summary>
	/// Orbit slots of the birth star's four planets, by planet index.
	/// </summary>
	private static readonly int[] birthOrbits = new int[] { 0, 2, 4, 7 };

	private static readonly EPlanetType[] birthTypes = new EPlanetType[]
	{
		EPlanetType.Vocano,
		EPlanetType.Ocean,
		EPlanetType.Desert,
		EPlanetType.Gas
	};

	private static readonly int[] themeByType = new int[] { 1, 9, 1, 6, 10, 2 };

	/// <summary>
	/// Type name keys indexed by planet type value and passed through Translate.
	/// </summary>
	private static readonly string[] typeNames = new string[]
	{
		"未知",
		"熔岩类行星",
		"海洋类行星",
		"沙漠类行星",
		"冰冻类行星",
		"气态巨星"
	};

	private static readonly string[] consonants = new string[]
	{
		"b", "c", "d", "f", "g", "k", "l", "m", "n", "p", "r", "s", "t", "v", "z", "th", "sh"
	};

	private static readonly string[] vowels = new string[]
	{
		"a", "e", "i", "o", "u", "ae", "ia", "or"
	};
}
