namespace Tests;

using UnityEngine;
using Xunit;

[Collection("game")]
public class ProductionTests
{
	static PlanetFactory Factory => GameMain.localPlanet.factory;

	// A point on the birth planet's surface, x metres east and z metres north of pos (or of a fixed spot).
	static Vector3 At(float x, float z, Vector3 pos = default(Vector3))
	{
		float r = (pos == Vector3.zero) ? GameMain.localPlanet.realRadius : pos.magnitude;
		Vector3 p = (pos == Vector3.zero) ? new Vector3(0.3f, 1f, 0.2f).normalized : pos.normalized;
		Vector3 east = Vector3.Cross(Vector3.up, p).normalized;
		return (p * r + east * x + Vector3.Cross(p, east) * z).normalized * r;
	}

	// Places the item's prebuild and finishes it as the player's build does; returns the entity.
	static int Build(int itemId, Vector3 pos, int[] veins = null)
	{
		PrebuildData prebuild = default(PrebuildData);
		prebuild.protoId = (short)itemId;
		prebuild.modelIndex = (short)LDB.items.Select(itemId).ModelIndex;
		prebuild.pos = pos;
		prebuild.rot = Maths.SphericalRotation(pos, 0f);
		if (veins != null)
		{
			prebuild.refCount = veins.Length;
			prebuild.refArr = veins;
		}
		int built = 0;
		System.Action<int> onBuild = id => built = id;
		Factory.onBuild += onBuild;
		Factory.BuildFinally(GameMain.mainPlayer, Factory.AddPrebuildDataWithComponents(prebuild));
		Factory.onBuild -= onBuild;
		return built;
	}

	static int Vein(EVeinType type)
	{
		for (int i = 1; i < Factory.veinCursor; i++)
			if (Factory.veinPool[i].id == i && Factory.veinPool[i].type == type)
				return i;
		return 0;
	}

	[Fact]
	public void AMinerMinesTheVeinUnderItUntilItIsGoneAndAPumpDrawsTheOceansWater()
	{
		TestGame.NewGame();
		int vein = Vein(EVeinType.Iron);
		Vector3 pos = Factory.veinPool[vein].pos;
		Factory.veinPool[vein].amount = 3;
		long planetAmount = GameMain.localPlanet.veinAmounts[(int)EVeinType.Iron];
		int miner = Build(2301, pos, new int[] { vein });
		int pump = Build(2306, At(0f, 2f, pos));
		Build(2203, At(3f, 0f, pos));
		Build(2203, At(-3f, 0f, pos));
		Host.Frames(1200);
		MinerComponent mined = Factory.factorySystem.minerPool[Factory.entityPool[miner].minerId];
		Assert.Equal(3, mined.productCount);
		Assert.Equal(0, mined.veinCount);
		Assert.Equal(0, Factory.veinPool[vein].id);
		Assert.Equal(planetAmount - 3, GameMain.localPlanet.veinAmounts[(int)EVeinType.Iron]);
		Assert.Equal(3, GameMain.statistics.production.factoryStatPool[Factory.index].productTotal[1001]);
		MinerComponent pumped = Factory.factorySystem.minerPool[Factory.entityPool[pump].minerId];
		Assert.Equal(1000, pumped.productId);
		Assert.True(pumped.productCount > 3);
	}

	[Fact]
	public void ANetworkShortOfGenerationServesPartlyAndAChargedAccumulatorCoversTheGap()
	{
		TestGame.NewGame();
		PowerSystem power = Factory.powerSystem;
		int vein = Vein(EVeinType.Copper);
		Vector3 pos = Factory.veinPool[vein].pos;
		int miner1 = Build(2301, pos, new int[] { vein });
		int miner2 = Build(2301, At(0f, 2f, pos), new int[] { vein });
		int tower = Build(2201, At(5f, 0f, pos));
		Build(2203, At(15f, 0f, pos));
		Host.Frames(10);
		int network = power.consumerPool[Factory.entityPool[miner1].powerConId].networkId;
		Assert.Equal(network, power.consumerPool[Factory.entityPool[miner2].powerConId].networkId);
		Assert.Equal(network, power.nodePool[Factory.entityPool[tower].powerNodeId].networkId);
		Assert.InRange(power.networkServes[network], 0.1f, 0.99f);
		Assert.True(power.netPool[network].energyServed < power.netPool[network].energyRequired);

		int accumulator = Build(2207, At(5f, 3f, pos));
		Host.Frames(10);
		Assert.Equal(1f, power.networkServes[network]);
		Assert.Equal(power.netPool[network].energyRequired, power.netPool[network].energyServed);
		Assert.True(power.accPool[Factory.entityPool[accumulator].powerAccId].curEnergy < 180000000L);

		Factory.RemoveEntityWithComponents(tower);
		Host.Frames(2);
		Assert.NotEqual(network, power.consumerPool[Factory.entityPool[miner1].powerConId].networkId);
		Assert.Equal(1u, Factory.entitySignPool[miner1].signType);
	}

	[Fact]
	public void ABuildingWithoutPowerOrFuelShowsItsWarningAndALowMechaRaisesTheWarningText()
	{
		TestGame.NewGame();
		int fractionator = Build(2314, At(0f, 0f));
		int plant = Build(2204, At(20f, 0f));
		Host.Frames(2);
		Assert.Equal(1u, Factory.entitySignPool[fractionator].signType);
		Assert.Equal(8u, Factory.entitySignPool[plant].signType);
		Assert.True(Factory.InsertInto(plant, 0, 1006));
		Host.Frames(2);
		Assert.Equal(0u, Factory.entitySignPool[plant].signType);

		WarningSystem warnings = GameMain.data.warningSystem;
		int changes = 0;
		warnings.onTextChanged += () => changes++;
		Assert.Equal(string.Empty, warnings.warningTexts);
		GameMain.mainPlayer.mecha.coreEnergy = 0.0;
		GameMain.mainPlayer.mecha.reactorEnergy = 0.0;
		Host.Frames(1);
		Assert.Equal("机甲燃料不足".Translate(), warnings.warningTexts);
		GameMain.mainPlayer.mecha.coreEnergy = GameMain.mainPlayer.mecha.coreEnergyCap;
		Host.Frames(1);
		Assert.Equal(string.Empty, warnings.warningTexts);
		Assert.Equal(1, changes);
	}
}
