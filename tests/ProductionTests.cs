/*
 * Runs small factories on a fresh birth planet and checks what they make, use and count in the
 * statistics. At builds surface points, Build places and finishes a building, PowerAt gives a spot
 * fuelled power, and Vein finds ore. Each test starts a new game, places buildings, wires some of
 * them by hand, runs frames and then reads the factory's component pools. Prebuilds are linked
 * with WriteObjectConn before Finish turns them into entities, so the links exist once the
 * building does.
 */
namespace Tests;

using UnityEngine;
using Xunit;
using static TestGame;

[Collection("game")]
public class ProductionTests
{
	/// <summary>
	/// Read on each use, so it always points at the factory of the game the current test started.
	/// </summary>
	static PlanetFactory Factory => GameMain.localPlanet.factory;

	// A point on the birth planet's surface, x metres east and z metres north of pos (or of a fixed spot).
	static Vector3 At(float x, float z, Vector3 pos = default(Vector3))
	{
		float r = (pos == Vector3.zero) ? GameMain.localPlanet.realRadius : pos.magnitude;
		Vector3 p = (pos == Vector3.zero) ? new Vector3(0.3f, 1f, 0.2f).normalized : pos.normalized;
		Vector3 east = Vector3.Cross(Vector3.up, p).normalized;
		return (p * r + east * x + Vector3.Cross(p, east) * z).normalized * r;
	}

	/// <summary>
	/// Chains Place and Finish. The result indexes entityPool, while Place's id is used negated in
	/// WriteObjectConn to mean a prebuild.
	/// </summary>
	static int Build(int itemId, Vector3 pos, int recipeId = 0, int[] veins = null) => Finish(Place(itemId, pos, recipeId, veins));

	// A thermal plant burning coal and a tesla tower covering pos.
	static int PowerAt(Vector3 pos)
	{
		// The plant sits 8 m east of pos and the tower 4 m east, so the tower lies between the
		// plant and pos.
		int plant = Build(2204, At(8f, 0f, pos));
		for (int i = 0; i < 5; i++)
			Factory.InsertInto(plant, 0, 1006);
		return Build(2201, At(4f, 0f, pos));
	}

	/// <summary>
	/// Scans the vein pool from index 1 and skips freed slots, whose id no longer equals their
	/// index. It returns the first vein of the given type, or 0 if there is none.
	/// </summary>
	static int Vein(EVeinType type)
	{
		for (int i = 1; i < Factory.veinCursor; i++)
			if (Factory.veinPool[i].id == i && Factory.veinPool[i].type == type)
				return i;
		return 0;
	}

	[Fact]
	public void AnAssemblerMakesItsProductFromItsInputsWithPowerCountedByTheStatisticsAndStopsWithoutIt()
	{
		TestGame.NewGame();
		Vector3 pos = At(0f, 0f);
		// Passes recipe 5 to the assembler.
		int assembler = Build(2303, pos, 5);
		int tower = PowerAt(pos);
		Host.Frames(1);
		// Each of the four inputs must be accepted into slot 0.
		for (int i = 0; i < 4; i++)
			Assert.True(Factory.InsertInto(assembler, 0, 1101));
		Host.Frames(40);
		// After 40 frames the animation shows it working (state 1) at full power.
		Assert.Equal(1u, Factory.entityAnimPool[assembler].state);
		Assert.Equal(1f, Factory.entityAnimPool[assembler].power);
		Host.Frames(400);
		AssemblerComponent made = Factory.factorySystem.assemblerPool[Factory.entityPool[assembler].assemblerId];
		// The four inputs have become four products in its single output slot, and the building
		// has gone idle with sign 6 because it has nothing left to work on.
		Assert.Equal(new int[] { 4 }, made.produced);
		Assert.Equal(0u, Factory.entityAnimPool[assembler].state);
		Assert.Equal(6u, Factory.entitySignPool[assembler].signType);
		// productIndices maps an item id to its slot in productPool. The test expects the
		// product's entries at 1 and 6, and the input's entry at 1 + 7, all to read 4.
		FactoryProductionStat stat = GameMain.statistics.production.factoryStatPool[Factory.index];
		ProductStat gears = stat.productPool[stat.productIndices[1201]];
		ProductStat iron = stat.productPool[stat.productIndices[1101]];
		Assert.Equal(4, gears.total[1]);
		Assert.Equal(4, gears.total[6]);
		Assert.Equal(4, iron.total[1 + 7]);
		Assert.Equal(4L, stat.consumeTotal[1101]);
		Assert.True(stat.powerPool[0].total[1] > 0L && stat.powerPool[1].total[1] > 0L);

		// Round-trips the statistics through memory. The stream is rewound to 0 before reading;
		// otherwise the reader would start at the end of what Export wrote.
		var stream = new System.IO.MemoryStream();
		GameMain.statistics.Export(new System.IO.BinaryWriter(stream));
		stream.Position = 0;
		GameStatData loaded = new GameStatData();
		loaded.Init(GameMain.data);
		loaded.Import(new System.IO.BinaryReader(stream));
		FactoryProductionStat loadedStat = loaded.production.factoryStatPool[Factory.index];
		Assert.Equal(4, loadedStat.productPool[loadedStat.productIndices[1201]].total[1]);
		Assert.Equal(stat.powerPool[1].total[1], loadedStat.powerPool[1].total[1]);

		// With the tower gone, four fresh inputs still yield nothing over 200 frames. The count
		// stays at 4 and the sign becomes 1, the same value the unpowered fractionator shows in
		// the warning test.
		Factory.RemoveEntityWithComponents(tower);
		for (int i = 0; i < 4; i++)
			Assert.True(Factory.InsertInto(assembler, 0, 1101));
		Host.Frames(200);
		Assert.Equal(new int[] { 4 }, Factory.factorySystem.assemblerPool[Factory.entityPool[assembler].assemblerId].produced);
		Assert.Equal(1u, Factory.entitySignPool[assembler].signType);
	}

	[Fact]
	public void StackedLabsResearchTheQueuedTechUntilItUnlocksItsRecipeAndTheQueueMovesOn()
	{
		TestGame.NewGame();
		GameHistoryData history = GameMain.history;
		foreach (int pre in new int[] { 1001, 1002, 1201, 1401 })
			history.UnlockTech(pre); // else enqueueing queues these pre-techs first
		Assert.True(history.EnqueueTech(1411));
		Assert.True(history.EnqueueTech(1412));
		TechState state = history.techStates[1411];
		// Leaves tech 1411 four hashes short of done, so a little matrix finishes it.
		state.hashUploaded = state.hashNeeded - 4;
		history.techStates[1411] = state;
		Vector3 pos = At(0f, 0f);
		// Recipe -1 for the lab; the upper lab is later checked to be in research mode.
		int lower = Build(2901, pos, -1);
		// The second lab is placed 2% further out along the same direction. Its slot 14 is linked
		// to the lower lab's slot 15 while it is still a prebuild, so when finished it stacks on
		// the lower one.
		int upperPrebuild = Place(2901, pos * 1.02f);
		Factory.WriteObjectConn(-upperPrebuild, 14, false, lower, 15);
		int upper = Finish(upperPrebuild);
		PowerAt(pos);
		LabComponent[] labs = Factory.factorySystem.labPool;
		int upperLab = Factory.entityPool[upper].labId;
		Assert.True(labs[upperLab].researchMode);
		Host.Frames(1);
		for (int i = 0; i < 4; i++)
			Assert.True(Factory.InsertInto(lower, 0, 6001));
		Host.Frames(20);
		Assert.Equal(3600, labs[upperLab].matrixServed[0]);
		Host.Frames(200);
		Assert.True(history.TechUnlocked(1411));
		Assert.True(history.RecipeUnlocked(63));
		// Finishing 1411 unlocks recipe 63 and moves the queue on, and the upper lab switches its
		// tech to follow.
		Assert.Equal(1412, history.currentTech);
		Assert.Equal(1412, labs[upperLab].techId);
		Assert.True(labs[upperLab].matrixServed[0] > 0);
		long hashed = GameMain.statistics.production.factoryStatPool[Factory.index].hashTotal;
		// Of all hashes counted, four went to finishing 1411 and the rest to 1412. The per-tick
		// history sums to the same total.
		Assert.Equal(4L, hashed - history.techStates[1412].hashUploaded);
		Assert.Equal(hashed, System.Linq.Enumerable.Sum(GameMain.statistics.techHashedHistory));
	}

	[Fact]
	public void AMinerMinesTheVeinUnderItUntilItIsGoneAndAPumpDrawsTheOceansWater()
	{
		TestGame.NewGame();
		int vein = Vein(EVeinType.Iron);
		Vector3 pos = Factory.veinPool[vein].pos;
		// Shrinks the vein to 3 so it runs out within the 1200 frames.
		Factory.veinPool[vein].amount = 3;
		long planetAmount = GameMain.localPlanet.veinAmounts[(int)EVeinType.Iron];
		int miner = Build(2301, pos, 0, new int[] { vein });
		int pump = Build(2306, At(0f, 2f, pos));
		// Two buildings of the type named wind in the power-network test, one on each side, power
		// the miner and the pump.
		Build(2203, At(3f, 0f, pos));
		Build(2203, At(-3f, 0f, pos));
		Host.Frames(1200);
		MinerComponent mined = Factory.factorySystem.minerPool[Factory.entityPool[miner].minerId];
		Assert.Equal(3, mined.productCount);
		Assert.Equal(0, mined.veinCount);
		// An emptied vein has its id set to 0, so Vein would no longer return it. The planet's
		// total for that ore drops by exactly the 3 mined.
		Assert.Equal(0, Factory.veinPool[vein].id);
		Assert.Equal(planetAmount - 3, GameMain.localPlanet.veinAmounts[(int)EVeinType.Iron]);
		Assert.Equal(3, GameMain.statistics.production.factoryStatPool[Factory.index].productTotal[1001]);
		MinerComponent pumped = Factory.factorySystem.minerPool[Factory.entityPool[pump].minerId];
		Assert.Equal(1000, pumped.productId);
		// The pump's output is not limited by the vein's 3, so it exceeds that count.
		Assert.True(pumped.productCount > 3);
	}

	[Fact]
	public void AFractionatorTurnsTheHydrogenOfItsInputBeltIntoDeuteriumAtItsProbability()
	{
		TestGame.NewGame();
		Vector3 pos = At(0f, 0f);
		int fractionator = Build(2314, pos);
		PowerAt(pos);
		int[] input = new int[4];
		int[] output = new int[4];
		// Builds two four-segment belts, the input from -5 to -2 m and the output from 2 to 5 m.
		// Each segment's slot 0 is linked to the next one's slot 1 while all are prebuilds.
		for (int i = 0; i < 4; i++)
		{
			input[i] = Place(2003, At(-5f + i, 0f, pos));
			output[i] = Place(2003, At(2f + i, 0f, pos));
			if (i > 0)
			{
				Factory.WriteObjectConn(-input[i - 1], 0, true, -input[i], 1);
				Factory.WriteObjectConn(-output[i - 1], 0, true, -output[i], 1);
			}
		}
		// The input belt's last segment feeds the fractionator's slot 1, and the fractionator's
		// slot 0 feeds the output belt's first segment.
		Factory.WriteObjectConn(-input[3], 0, true, fractionator, 1);
		Factory.WriteObjectConn(fractionator, 0, true, -output[0], 1);
		int inBelt = Factory.entityPool[Finish(input[0])].beltId;
		for (int i = 1; i < 4; i++)
			Finish(input[i]);
		for (int i = 0; i < 3; i++)
			Finish(output[i]);
		int outBelt = Factory.entityPool[Finish(output[3])].beltId;
		CargoTraffic traffic = Factory.cargoTraffic;
		int fed = 0;
		int hydrogen = 0;
		int deuterium = 0;
		// Each frame tries to put one item on the head of the input belt and takes at most one
		// item off the rear of the output belt, tallying what comes out.
		for (int t = 0; t < 3000; t++)
		{
			fed += traffic.TryInsertItemAtHead(inBelt, 1120) ? 1 : 0;
			Host.Frames(1);
			int item = traffic.TryPickItemAtRear(outBelt, 0, null);
			hydrogen += (item == 1120) ? 1 : 0;
			deuterium += (item == 1121) ? 1 : 0;
		}
		FractionateComponent fractionating = Factory.factorySystem.fractionatePool[Factory.entityPool[fractionator].fractionateId];
		Assert.Equal(0.01f, fractionating.produceProb);
		// Nearly everything fed comes back out; up to 100 items may still be on the belts or
		// inside the machine.
		Assert.InRange(hydrogen + deuterium, fed - 100, fed);
		// A wide window for the random 1% draw over this many items.
		Assert.InRange(deuterium, 2, 26);
		FactoryProductionStat stat = GameMain.statistics.production.factoryStatPool[Factory.index];
		// Each unit of the product used up one unit of input, and at most one may still be inside
		// the machine when counting stops.
		Assert.Equal(stat.productTotal[1121], stat.consumeTotal[1120]);
		Assert.InRange(stat.productTotal[1121], deuterium, deuterium + 1);
	}

	[Fact]
	public void ANetworkShortOfGenerationServesPartlyAChargedAccumulatorCoversTheGapAndARemovedNodeSplitsIt()
	{
		TestGame.NewGame();
		PowerSystem power = Factory.powerSystem;
		int vein = Vein(EVeinType.Copper);
		Vector3 pos = Factory.veinPool[vein].pos;
		int miner1 = Build(2301, pos, 0, new int[] { vein });
		int miner2 = Build(2301, At(0f, 2f, pos), 0, new int[] { vein });
		// Towers at 5 m and 15 m chain the generator at 25 m to the two miners, so all of them
		// share one network.
		int tower = Build(2201, At(5f, 0f, pos));
		int link = Build(2201, At(15f, 0f, pos));
		int wind = Build(2203, At(25f, 0f, pos));
		Host.Frames(10);
		int network = power.consumerPool[Factory.entityPool[miner1].powerConId].networkId;
		Assert.Equal(network, power.consumerPool[Factory.entityPool[miner2].powerConId].networkId);
		Assert.Equal(network, power.nodePool[Factory.entityPool[wind].powerNodeId].networkId);
		// The one generator cannot meet the two miners' demand, so the network is only partly
		// served.
		Assert.InRange(power.networkServes[network], 0.1f, 0.99f);
		Assert.True(power.netPool[network].energyServed < power.netPool[network].energyRequired);

		int accumulator = Build(2207, At(5f, 3f, pos));
		Host.Frames(10);
		Assert.Equal(1f, power.networkServes[network]);
		Assert.Equal(power.netPool[network].energyRequired, power.netPool[network].energyServed);
		// The accumulator takes up the shortfall, and its stored energy reads below 180000000
		// afterwards.
		Assert.True(power.accPool[Factory.entityPool[accumulator].powerAccId].curEnergy < 180000000L);

		// Removing the middle tower cuts the wind off from the miners. The miners' side still has
		// the tower and the accumulator: no generating capacity, yet it is fully served.
		Factory.RemoveEntityWithComponents(link);
		Host.Frames(2);
		int split = power.consumerPool[Factory.entityPool[miner1].powerConId].networkId;
		Assert.NotEqual(split, power.nodePool[Factory.entityPool[wind].powerNodeId].networkId);
		Assert.Equal(split, power.nodePool[Factory.entityPool[tower].powerNodeId].networkId);
		Assert.Equal(0L, power.netPool[split].energyCapacity);
		Assert.Equal(1f, power.networkServes[split]);
		Factory.RemoveEntityWithComponents(tower);
		Host.Frames(2);
		// With the last tower gone the miner has no network and shows sign 1.
		Assert.Equal(1u, Factory.entitySignPool[miner1].signType);
	}

	[Fact]
	public void SolarPanelsFollowTheSunAThermalPlantBurnsItsFuelAndARayReceiverDrawsOnTheSwarm()
	{
		TestGame.NewGame();
		PowerSystem power = Factory.powerSystem;
		// A surface point facing the sun; -sun is the point on the far side.
		Vector3 sun = GameMain.localPlanet.runtimeLocalSunDirection.normalized * GameMain.localPlanet.realRadius;
		int day = Build(2205, sun);
		int night = Build(2205, -sun);
		Build(2202, At(0f, 3f, sun));
		int plant = Build(2204, At(0f, 6f, sun));
		// Two fuel items; after 60 frames one has burned and the statistics count one consumed.
		Factory.InsertInto(plant, 0, 1006);
		Factory.InsertInto(plant, 0, 1006);
		int receiver = Build(2208, At(6f, 0f, sun));
		DysonSphere sphere = GameMain.data.CreateDysonSphere(GameMain.localStar.index);
		float radius = sphere.swarm.orbits[1].radius;
		// Adds 600 sails on orbit 1, spaced 0.5 degrees apart around the y axis, so they cover 300
		// degrees. Each moves tangentially at the circular speed sqrt(gravity / radius); for
		// example, i = 180 puts a sail at 90 degrees. They last 100000 ticks from now.
		for (int i = 0; i < 600; i++)
		{
			Quaternion at = Quaternion.Euler(0f, i * 0.5f, 0f);
			Vector3 vel = at * new Vector3(0f, 0f, Mathf.Sqrt(sphere.gravity / radius));
			sphere.swarm.AddSolarSail(new DysonSail { px = (at * Vector3.right).x * radius, pz = (at * Vector3.right).z * radius, vx = vel.x, vz = vel.z, gs = 1f }, 1, GameMain.gameTick + 100000);
		}
		Host.Frames(60);
		// The sunward panel gives between 5900 and 6000 times the planet's luminosity; the
		// night-side panel gives nothing.
		Assert.InRange(power.genPool[Factory.entityPool[day].powerGenId].capacityCurrentTick, (long)(5900f * GameMain.localPlanet.luminosity), (long)(6000f * GameMain.localPlanet.luminosity));
		Assert.Equal(0L, power.genPool[Factory.entityPool[night].powerGenId].capacityCurrentTick);
		Assert.Equal(1, power.genPool[Factory.entityPool[plant].powerGenId].fuelCount);
		Assert.Equal(1L, GameMain.statistics.production.factoryStatPool[Factory.index].consumeTotal[1006]);
		PowerGeneratorComponent gamma = power.genPool[Factory.entityPool[receiver].powerGenId];
		Assert.True(sphere.energyReqCurrentTick > 0L && sphere.energyRespCoef > 0f);
		Assert.True(gamma.warmup > 0f);
		// The receiver's output scales with the sphere's response coefficient, allowing up to 2%
		// above 250000 times it.
		Assert.InRange(gamma.capacityCurrentTick, (long)(sphere.energyRespCoef * 250000f), (long)(sphere.energyRespCoef * 250000f * 1.02f));
	}

	[Fact]
	public void ABuildingWithoutPowerOrFuelShowsItsWarningAndALowMechaRaisesTheWarningText()
	{
		TestGame.NewGame();
		int fractionator = Build(2314, At(0f, 0f));
		int plant = Build(2204, At(20f, 0f));
		Host.Frames(2);
		Assert.Equal(1u, Factory.entitySignPool[fractionator].signType);
		// The unpowered fractionator shows 1, and the plant with no fuel shows 8 until one fuel
		// item is inserted.
		Assert.Equal(8u, Factory.entitySignPool[plant].signType);
		Assert.True(Factory.InsertInto(plant, 0, 1006));
		Host.Frames(2);
		Assert.Equal(0u, Factory.entitySignPool[plant].signType);

		WarningSystem warnings = GameMain.data.warningSystem;
		int changes = 0;
		warnings.onTextChanged += () => changes++;
		Assert.Equal(string.Empty, warnings.warningTexts);
		// Draining both mecha energy stores makes the warning text the translation of that key.
		// Refilling the core clears it again.
		GameMain.mainPlayer.mecha.coreEnergy = 0.0;
		GameMain.mainPlayer.mecha.reactorEnergy = 0.0;
		Host.Frames(1);
		Assert.Equal("机甲燃料不足".Translate(), warnings.warningTexts);
		GameMain.mainPlayer.mecha.coreEnergy = GameMain.mainPlayer.mecha.coreEnergyCap;
		Host.Frames(1);
		Assert.Equal(string.Empty, warnings.warningTexts);
		Assert.Equal(1, changes);
	}

	[Fact]
	public void ExchangersEmptyAndFillAccumulatorsFromTheirBeltsAndAWirelessTowerChargesTheMechaBesideIt()
	{
		TestGame.NewGame();
		// Moves to the test's building spot only once the mecha is on the ground.
		Host.Frames(120); // the mecha comes down from the landing place to the ground under it
		PowerSystem power = Factory.powerSystem;
		Vector3 pos = At(0f, 0f);
		// Recipe -1 gives the discharging exchanger and 1 the charging one. Each is fed by a
		// single belt into its slot 0.
		int discharging = Build(2209, pos, -1);
		int charging = Build(2209, At(0f, 4f, pos), 1);
		int[] belts = new int[2];
		int[] exchangers = new int[] { discharging, charging };
		for (int i = 0; i < 2; i++)
		{
			int belt = Place(2003, At(-3f, 4f * i, pos));
			Factory.WriteObjectConn(-belt, 0, true, exchangers[i], 0);
			belts[i] = Factory.entityPool[Finish(belt)].beltId;
		}
		Assert.True(Factory.cargoTraffic.TryInsertItemAtHead(belts[0], 2207));
		Assert.True(Factory.cargoTraffic.TryInsertItemAtHead(belts[1], 2206));
		Mecha mecha = GameMain.mainPlayer.mecha;
		// Half-empties the core so it has room to charge.
		mecha.coreEnergy = mecha.coreEnergyCap * 0.5;
		int charger = Build(2202, GameMain.mainPlayer.position);
		double before = mecha.coreEnergy;
		Host.Frames(60);
		// The energy gained unpowered over 60 frames is a baseline that is subtracted from the
		// powered gain.
		double unpowered = mecha.coreEnergy - before;
		PowerAt(GameMain.mainPlayer.position);
		Host.Frames(1);
		before = mecha.coreEnergy;
		Host.Frames(60);
		// The powered gain over that baseline must be 60% to 100% of 49500 per frame for 60
		// frames: from 1782000 to 2970000.
		Assert.InRange(mecha.coreEnergy - before - unpowered, 0.6 * 49500.0 * 60.0, 49500.0 * 60.0);
		Assert.True(mecha.energyChanges[2] > 0.0); // the charge is still counted when the energy panel and the tower's window read it
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, charger);
		Host.Frames(2);
		Assert.Contains(Host.Screen(), line => line == "UI Root/uiGame/powerNodeWindow/charge/state: " + StringTranslate.Translate("正在充电"));
		// Gives the exchangers time to process one item each. The discharging exchanger ends up on
		// the charger's network.
		Host.Frames(380);
		PowerExchangerComponent emptied = power.excPool[Factory.entityPool[discharging].powerExcId];
		PowerExchangerComponent filled = power.excPool[Factory.entityPool[charging].powerExcId];
		Assert.Equal(power.nodePool[Factory.entityPool[charging].powerNodeId].networkId, emptied.networkId);
		Assert.Equal(1, emptied.emptyCount);
		Assert.Equal(1, filled.fullCount);
		FactoryProductionStat stat = GameMain.statistics.production.factoryStatPool[Factory.index];
		// Each exchanger takes in one item and gives out the other kind, so each id is consumed
		// once and produced once.
		Assert.Equal(1L, stat.consumeTotal[2207]);
		Assert.Equal(1L, stat.productTotal[2207]);
		Assert.Equal(1L, stat.consumeTotal[2206]);
		Assert.Equal(1L, stat.productTotal[2206]);
	}
}
