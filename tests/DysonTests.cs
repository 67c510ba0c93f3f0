/*
 * Drives a new game through its Dyson systems: sails put straight into a swarm, a shell over
 * finished nodes, a sphere saved and loaded, and an ejector, a silo and a receiver built on the
 * local planet and worked by simulated clicks. The helpers place buildings by a direction from the
 * planet's centre and power them. Other helpers open a building's window with items in hand and
 * read the sails back from the swarm's buffer. Each test starts its own game with
 * TestGame.NewGame, and Dispose ends it.
 */
namespace Tests;

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("game")]
public class DysonTests : System.IDisposable
{
	public void Dispose()
	{
		// Runs after each fact, so a test's game is gone before the next test in the collection
		// starts one.
		TestGame.EndGame();
	}

	// a building placed on the local planet at dir (in the planet's frame) as the build tool finishes it
	static int Build(int protoId, Vector3 dir)
	{
		// Only the direction of dir matters: it is scaled to the planet's real radius. The id
		// returned is entityCursor - 1, so this relies on the finished building taking the slot
		// just below the cursor.
		PlanetFactory factory = GameMain.localPlanet.factory;
		Vector3 pos = dir.normalized * factory.planet.realRadius;
		Quaternion rot = Maths.SphericalRotation(pos, 0f);
		PrebuildData prebuild = new PrebuildData { protoId = (short)protoId, modelIndex = (short)LDB.items.Select(protoId).ModelIndex, pos = pos, rot = rot, pos2 = pos, rot2 = rot };
		factory.BuildFinally(GameMain.mainPlayer, factory.AddPrebuildDataWithComponents(prebuild));
		return factory.entityCursor - 1;
	}

	// a tesla tower beside dir, and wind turbines beside it when windCount > 0
	static void Power(Vector3 dir, int windCount)
	{
		// side is perpendicular to dir and to the x axis, and along is perpendicular to both,
		// giving two tangents at dir; a dir parallel to x would leave side zero. Offsets apply to
		// the unit direction before Build scales it, so 0.02 is 2% of the radius.
		Vector3 side = Vector3.Cross(dir, Vector3.right).normalized;
		Vector3 along = Vector3.Cross(dir.normalized, side);
		Build(2201, dir.normalized + side * 0.02f);
		// Building i sits 0.03 out along side and i * 0.03 along along, so six of them form a row
		// from 0 to 0.15.
		for (int i = 0; i < windCount; i++)
		{
			Build(2203, dir.normalized + side * 0.03f + along * (i * 0.03f));
		}
	}

	// A press of the left mouse button at the control's middle, or at an offset from it.
	static void Press(Transform control, Vector3 offset = default(Vector3))
	{
		// The control must be a RectTransform; the centre of its rect is turned into world space
		// before the offset is added.
		RectTransform rect = (RectTransform)control;
		TestGame.ClickAt(rect.TransformPoint(rect.rect.center) + offset);
	}

	// The mecha walks to the building and opens its window; the items put in hand go into the serving box's slot by the mouse. The window.
	static Transform Open(int entity, int itemId, int count)
	{
		// Moving the player onto the building first puts it in reach, and the two frames let the
		// inspect action open the window before it is looked up. Item 1501 picks the ejector
		// window, any other id the silo window.
		GameMain.mainPlayer.position = GameMain.localPlanet.factory.entityPool[entity].pos;
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, entity);
		Host.Frames(2);
		Transform window = UIRoot.instance.uiGame.transform.Find(itemId == 1501 ? "ejectorWindow" : "siloWindow");
		GameMain.mainPlayer.SetHandItemId_Unsafe(itemId);
		GameMain.mainPlayer.SetHandItemCount_Unsafe(count);
		// 25 right and 25 down from the grid's corner is the middle of a 50-wide first slot; the
		// assert checks the whole hand stack went in.
		TestGame.ClickAt(window.Find("serving/grid/content").position + new Vector3(25f, -25f, 0f));
		Assert.Equal(0, GameMain.mainPlayer.inhandItemCount);
		return window;
	}

	/// <summary>
	/// Reads the first sailCursor sails out of the private swarmBuffer by reflection, so the
	/// positions are those the swarm's buffer holds after the frames run.
	/// </summary>
	static DysonSail[] Sails(DysonSwarm swarm)
	{
		DysonSail[] sails = new DysonSail[swarm.sailCursor];
		((ComputeBuffer)typeof(DysonSwarm).GetField("swarmBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(swarm)).GetData(sails, 0, 0, sails.Length);
		return sails;
	}

	static void AddSails(DysonSphere sphere, int count, float radius, long expiry)
	{
		// The speed sqrt(gravity / radius) is the circular-orbit speed at that radius. Sail i sits
		// i * 0.5 degrees about y in the xz plane, so 600 sails span 0 to 299.5 degrees, and each
		// moves along the tangent at its point, on orbit 1 until tick expiry.
		float speed = Mathf.Sqrt(sphere.gravity / radius);
		for (int i = 0; i < count; i++)
		{
			Quaternion at = Quaternion.Euler(0f, i * 0.5f, 0f);
			Vector3 pos = at * new Vector3(radius, 0f, 0f);
			Vector3 vel = at * new Vector3(0f, 0f, speed);
			sphere.swarm.AddSolarSail(new DysonSail { px = pos.x, pz = pos.z, vx = vel.x, vz = vel.z, gs = 1f }, 1, expiry);
		}
	}

	[Fact]
	public void SailsKeepTheirOrbitThroughBufferGrowthAndASaveAndExpire()
	{
		TestGame.NewGame();
		DysonSphere sphere = GameMain.data.CreateDysonSphere(GameMain.localStar.index);
		float radius = sphere.swarm.orbits[1].radius;
		AddSails(sphere, 600, radius, GameMain.gameTick + 300);
		// Adding 600 sails at once must grow the capacity to 1024.
		Assert.Equal(1024, sphere.swarm.sailCapacity);
		Host.Frames(120);
		DysonSail[] sails = Sails(sphere.swarm);
		Assert.Equal(600, sphere.swarm.sailCount);
		Assert.Equal(600, sphere.swarm.SailCountOnOrbit(1));
		Assert.Equal(600L * sphere.energyGenPerSail, sphere.energyGenCurrentTick);
		foreach (DysonSail sail in sails)
		{
			// Each sail is still within 1% of the orbit radius after 120 frames.
			Assert.InRange(new Vector3(sail.px, sail.py, sail.pz).magnitude, radius * 0.99f, radius * 1.01f);
		}
		// Sail 0 starts at z = 0, so z past 100 shows the sails moved along the orbit.
		Assert.True(sails[0].pz > 100f);

		// The export is read into a separate sphere, which must hold the same count and the same
		// last sail, and is then freed so it leaves nothing behind.
		MemoryStream stream = new MemoryStream();
		sphere.Export(new BinaryWriter(stream));
		stream.Position = 0;
		DysonSphere loaded = new DysonSphere();
		loaded.Init(GameMain.data, GameMain.localStar);
		loaded.Import(new BinaryReader(stream));
		Assert.Equal(600, loaded.swarm.SailCountOnOrbit(1));
		Assert.Equal(sails[599].px, Sails(loaded.swarm)[599].px);
		loaded.Free();

		// These 200 frames carry the game past the expiry set 300 ticks after the sails were
		// added, so orbit 1 is empty.
		Host.Frames(200);
		Assert.Equal(0, sphere.swarm.sailCount);
		Assert.Equal(0, sphere.swarm.SailCountOnOrbit(1));
	}

	[Fact]
	public void AShellOnBuiltNodesAbsorbsSailsAndTheSphereGivesMoreEnergy()
	{
		TestGame.NewGame();
		DysonSphere sphere = GameMain.data.CreateDysonSphere(GameMain.localStar.index);
		DysonSphereLayer layer = sphere.layersSorted[0];
		Vector3 pole = new Vector3(0f, 0f, layer.orbitRadius);
		// Three nodes on the first layer, 20 degrees apart, join in a ring of frames that bounds
		// one shell.
		int[] ids = { layer.NewDysonNode(0, pole), layer.NewDysonNode(0, Quaternion.Euler(0f, 20f, 0f) * pole), layer.NewDysonNode(0, Quaternion.Euler(-20f, 10f, 0f) * pole) };
		for (int i = 0; i < 3; i++)
		{
			// (i + 1) % 3 closes the ring: the frames are 0-1, 1-2 and 2-0.
			Assert.True(layer.NewDysonFrame(0, ids[i], ids[(i + 1) % 3], false) > 0);
		}
		DysonShell shell = layer.shellPool[layer.NewDysonShell(0, new List<int>(ids))];
		Assert.True(shell.vertexCount > 0);
		foreach (int id in ids)
		{
			DysonNode node = layer.nodePool[id];
			// Each node is built up until sp reaches spMax, and its render segment must then show
			// full progress.
			while (node.sp < node.spMax)
			{
				sphere.ConstructSp(node);
			}
			Assert.Equal(1f, sphere.modelRenderer.batches[node.protoId].segs[node.modelIdx - 1].progress0);
		}
		AddSails(sphere, 200, sphere.swarm.orbits[1].radius, GameMain.gameTick + 100000);
		Host.Frames(2);
		// Two frames after the sails arrive, the layers' energy is only the three finished nodes,
		// 3 * 30 * energyGenPerNode.
		long nodesOnly = sphere.energyGenCurrentTick_Layers;
		Assert.Equal(3L * 30 * sphere.energyGenPerNode, nodesOnly);

		Host.Frames(240);
		GameMain.gameTick += DysonSwarm.kAbsorbTick; // the sails taken in these frames end their absorbing time
		Host.Frames(2);
		Assert.True(shell.cellPoint > 0);
		Assert.Equal(200 - shell.cellPoint, sphere.swarm.sailCount);
		Assert.True(sphere.energyGenCurrentTick_Layers > nodesOnly);
		// Each absorbed sail is one cell point and one sail fewer in the swarm, and the energy it
		// adds comes in whole steps of energyGenPerShell.
		Assert.Equal(0L, (sphere.energyGenCurrentTick_Layers - nodesOnly) % sphere.energyGenPerShell);
		Assert.Equal(sphere.energyGenCurrentTick_Swarm + sphere.energyGenCurrentTick_Layers, sphere.energyGenCurrentTick);
	}

	[Fact]
	public void AnOldSaveGivesRenderDataToTheNodesOfEveryLayer()
	{
		TestGame.NewGame();
		DysonSphere sphere = GameMain.data.CreateDysonSphere(GameMain.localStar.index);
		// Layers are added at the sphere's max orbit radius, as adjusted by QueryLayerRadius,
		// until kMaxLayerCount is reached; one node then goes on the last layer.
		while (sphere.layerCount < DysonSphere.kMaxLayerCount)
		{
			float radius = sphere.maxOrbitRadius;
			Assert.True(sphere.QueryLayerRadius(ref radius, out float speed));
			sphere.AddLayer(radius, Quaternion.identity, speed);
		}
		DysonSphereLayer last = sphere.GetLayer(DysonSphere.kMaxLayerCount);
		last.NewDysonNode(0, new Vector3(0f, 0f, last.orbitRadius));
		MemoryStream stream = new MemoryStream();
		sphere.Export(new BinaryWriter(stream));
		byte[] old = stream.ToArray();
		old[0] = 1; // the version before node render data was saved
		DysonSphere loaded = new DysonSphere();
		loaded.Init(GameMain.data, GameMain.localStar);
		loaded.Import(new BinaryReader(new MemoryStream(old)));
		// The node on the last layer must still get a render-data entry whose layerId is that
		// layer.
		Assert.Equal(DysonSphere.kMaxLayerCount, loaded.nrdPool[loaded.FindNode(DysonSphere.kMaxLayerCount, 1).rid].layerId);
	}

	[Fact]
	public void AnEjectorWithSailsFiresThemOntoItsOrbitWhereTheyLiveTheirLife()
	{
		TestGame.NewGame();
		PlanetData planet = GameMain.localPlanet;
		DysonSwarm swarm = GameMain.data.CreateDysonSphere(planet.star.index).swarm;
		VectorLF3 star = planet.star.uPosition;
		// Crossing orbit 1's up with the star-to-planet line gives a direction in the orbit's
		// plane, so target is a point on orbit 1. dir turns the way to it into the planet's own
		// frame, so the ejector stands toward its orbit.
		VectorLF3 target = star + VectorLF3.Cross((VectorLF3)swarm.orbits[1].up, star - planet.uPosition).normalized * swarm.orbits[1].radius;
		Vector3 dir = Maths.QInvRotate(planet.runtimeRotation, (Vector3)(target - planet.uPosition).normalized);
		int entity = Build(2311, dir);
		Power(dir, 6);
		FactorySystem factorySystem = planet.factory.factorySystem;
		int id = planet.factory.entityPool[entity].ejectorId;
		Host.Frames(1);
		Transform window = Open(entity, 1501, 3); // the sails from the hand into its serving box, then the first orbit picked
		Assert.Equal(3, factorySystem.ejectorPool[id].bulletCount);
		// Pressing the orbit-1 button sets orbitId, and 60 frames later the ejector must report a
		// usable target.
		Press(window.Find("orbits/orbit-1"));
		Assert.Equal(1, factorySystem.ejectorPool[id].orbitId);
		Host.Frames(60);
		Assert.Equal(EjectorComponent.ETargetState.OK, factorySystem.ejectorPool[id].targetState);
		Host.Frames(1200);
		// Within 1200 frames all three are fired, and each lands within 1000 of the orbit radius.
		Assert.Equal(0, factorySystem.ejectorPool[id].bulletCount);
		Assert.Equal(3, swarm.SailCountOnOrbit(1));
		foreach (DysonSail sail in Sails(swarm))
		{
			Assert.InRange(new Vector3(sail.px, sail.py, sail.pz).magnitude, swarm.orbits[1].radius - 1000f, swarm.orbits[1].radius + 1000f);
		}
		// solarSailLife is scaled by 60 to count in ticks.
		GameMain.gameTick += (long)(GameMain.history.solarSailLife * 60f); // the sails' life runs out
		Host.Frames(1);
		Assert.Equal(0, swarm.sailCount);
	}

	[Fact]
	public void ASilosRocketFliesToAPlannedNodeAndBuildsIt()
	{
		TestGame.NewGame();
		PlanetData planet = GameMain.localPlanet;
		DysonSphere sphere = GameMain.data.CreateDysonSphere(planet.star.index);
		DysonSphereLayer layer = sphere.layersSorted[0];
		// The planned node sits on the first layer, on the line from the star through the planet.
		DysonNode node = layer.nodePool[layer.NewDysonNode(0, (Vector3)(planet.uPosition - planet.star.uPosition).normalized * layer.orbitRadius)];
		Vector3 dir = new Vector3(0.3f, 1f, 0.2f).normalized;
		int entity = Build(2312, dir);
		Power(dir, 10);
		Host.Frames(1);
		Open(entity, 1503, 1); // the rocket from the hand into its serving box
		bool drawn = false;
		// Up to 6000 frames, stopping once the node's sp leaves 0; drawn notes whether exactly one
		// rocket was ever rendered on the way.
		for (int i = 0; i < 6000 && node.sp == 0; i++)
		{
			Host.Frames(1);
			drawn |= sphere.rocketRenderer.count == 1;
		}
		Assert.Equal(1, node.sp);
		Assert.True(drawn);
		Assert.Equal(0, planet.factory.factorySystem.siloPool[planet.factory.entityPool[entity].siloId].bulletCount);
		// One rocket adds one point: sp is 1, spReqOrder drops to spMax - 1, the silo is empty and
		// no rocket is drawn any more.
		Assert.Equal(node.spMax - 1, node.spReqOrder);
		Assert.Equal(0, sphere.rocketRenderer.count);
	}

	[Fact]
	public void ARayReceiverFacingTheStarTakesPowerFromTheSwarm()
	{
		TestGame.NewGame();
		PlanetData planet = GameMain.localPlanet;
		DysonSphere sphere = GameMain.data.CreateDysonSphere(planet.star.index);
		AddSails(sphere, 700, sphere.swarm.orbits[1].radius, GameMain.gameTick + 100000);
		Vector3 dir = planet.runtimeLocalSunDirection.normalized;
		// The receiver stands along the planet's local sun direction, with a consumer 0.04 to its
		// side. Power(dir, 0) builds only the first building beside them, so they share a net.
		// After 120 frames the sphere must get a request and respond, and the net must serve.
		int receiver = Build(2208, dir);
		int consumer = Build(2311, dir + Vector3.Cross(dir, Vector3.right).normalized * 0.04f);
		Power(dir, 0);
		Host.Frames(120);
		PowerSystem power = planet.factory.powerSystem;
		Assert.True(sphere.energyReqCurrentTick > 0L);
		Assert.True(sphere.energyRespCoef > 0f);
		Assert.True(power.genPool[planet.factory.entityPool[receiver].powerGenId].capacityCurrentTick > 0L);
		int net = power.consumerPool[planet.factory.entityPool[consumer].powerConId].networkId;
		Assert.True(net > 0 && power.networkServes[net] > 0f);

		// its window by the mouse, once the ion layer and the receiver's research are known: the lens from the hand into its slot, the photon mode and back to power
		int gen = planet.factory.entityPool[receiver].powerGenId;
		GameMain.history.UnlockTechFunction(17, 1.0, 1);
		GameMain.history.UnlockTech(1504); // the receiver's research makes its photons known
		GameMain.mainPlayer.position = planet.factory.entityPool[receiver].pos;
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, receiver);
		Host.Frames(2);
		Transform window = UIRoot.instance.uiGame.transform.Find("powerGeneratorWindow");
		GameMain.mainPlayer.SetHandItemId_Unsafe(1209);
		GameMain.mainPlayer.SetHandItemCount_Unsafe(2);
		// Two of the hand item give 2 * 3600 catalyst points, 3600 each.
		Press(window.Find("gamma/catalyst-button"));
		Assert.Equal(2 * 3600, power.genPool[gen].catalystPoint);
		Press(window.Find("gamma/mode2"));
		Assert.Equal(1208, power.genPool[gen].productId);
		Host.Frames(12);
		// After 12 frames no line on screen may show an empty colour tag, NaN or infinity.
		Assert.DoesNotContain(Host.Screen(), line => line.Contains("<color=\"#\">") || line.Contains("NaN") || line.Contains("∞"));

		// a receiver making power, its setting copied onto this one, takes the photons made back to the package once
		int other = Build(2208, dir - Vector3.Cross(dir, Vector3.right).normalized * 0.04f);
		// A productCount of 2 stands for photons made. Pasting the other receiver's setting resets
		// productId to 0, moves those 2 into the package and leaves the count at 0.
		power.genPool[gen].productCount = 2f;
		int photons = GameMain.mainPlayer.package.GetItemCount(1208);
		planet.factory.CopyEntitySetting(other);
		planet.factory.PasteEntitySetting(receiver);
		Assert.Equal(0, power.genPool[gen].productId);
		Assert.Equal(photons + 2, GameMain.mainPlayer.package.GetItemCount(1208));
		Assert.Equal(0f, power.genPool[gen].productCount);
		// mode2 then mode1 returns the receiver to productId 0.
		Press(window.Find("gamma/mode2"));
		Press(window.Find("gamma/mode1"));
		Assert.Equal(0, power.genPool[gen].productId);
	}
}
