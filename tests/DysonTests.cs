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
		UIRoot.instance.backToMainMenu = true;
		DSPGame.EndGame();
		Host.Frames(5);
	}

	static DysonSail[] Sails(DysonSwarm swarm)
	{
		DysonSail[] sails = new DysonSail[swarm.sailCursor];
		((ComputeBuffer)typeof(DysonSwarm).GetField("swarmBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(swarm)).GetData(sails, 0, 0, sails.Length);
		return sails;
	}

	static void AddSails(DysonSphere sphere, int count, float radius, long expiry)
	{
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
		Assert.Equal(1024, sphere.swarm.sailCapacity);
		Host.Frames(120);
		DysonSail[] sails = Sails(sphere.swarm);
		Assert.Equal(600, sphere.swarm.sailCount);
		Assert.Equal(600, sphere.swarm.SailCountOnOrbit(1));
		Assert.Equal(600L * sphere.energyGenPerSail, sphere.energyGenCurrentTick);
		foreach (DysonSail sail in sails)
		{
			Assert.InRange(new Vector3(sail.px, sail.py, sail.pz).magnitude, radius * 0.99f, radius * 1.01f);
		}
		Assert.True(sails[0].pz > 100f);

		MemoryStream stream = new MemoryStream();
		sphere.Export(new BinaryWriter(stream));
		stream.Position = 0;
		DysonSphere loaded = new DysonSphere();
		loaded.Init(GameMain.data, GameMain.localStar);
		loaded.Import(new BinaryReader(stream));
		Assert.Equal(600, loaded.swarm.SailCountOnOrbit(1));
		Assert.Equal(sails[599].px, Sails(loaded.swarm)[599].px);
		loaded.Free();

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
		int[] ids = { layer.NewDysonNode(0, pole), layer.NewDysonNode(0, Quaternion.Euler(0f, 20f, 0f) * pole), layer.NewDysonNode(0, Quaternion.Euler(-20f, 10f, 0f) * pole) };
		for (int i = 0; i < 3; i++)
		{
			Assert.True(layer.NewDysonFrame(0, ids[i], ids[(i + 1) % 3], false) > 0);
		}
		DysonShell shell = layer.shellPool[layer.NewDysonShell(0, new List<int>(ids))];
		Assert.True(shell.vertexCount > 0);
		foreach (int id in ids)
		{
			DysonNode node = layer.nodePool[id];
			while (node.sp < node.spMax)
			{
				sphere.ConstructSp(node);
			}
			Assert.Equal(1f, sphere.modelRenderer.batches[node.protoId].segs[node.modelIdx - 1].progress0);
		}
		AddSails(sphere, 200, sphere.swarm.orbits[1].radius, GameMain.gameTick + 100000);
		Host.Frames(2);
		long nodesOnly = sphere.energyGenCurrentTick_Layers;
		Assert.Equal(3L * 30 * sphere.energyGenPerNode, nodesOnly);

		Host.Frames(DysonSwarm.kAbsorbTick + 240);
		Assert.True(shell.cellPoint > 0);
		Assert.Equal(200 - shell.cellPoint, sphere.swarm.sailCount);
		Assert.True(sphere.energyGenCurrentTick_Layers > nodesOnly);
		Assert.Equal(0L, (sphere.energyGenCurrentTick_Layers - nodesOnly) % sphere.energyGenPerShell);
		Assert.Equal(sphere.energyGenCurrentTick_Swarm + sphere.energyGenCurrentTick_Layers, sphere.energyGenCurrentTick);
	}

	[Fact]
	public void AnOldSaveGivesRenderDataToTheNodesOfEveryLayer()
	{
		TestGame.NewGame();
		DysonSphere sphere = GameMain.data.CreateDysonSphere(GameMain.localStar.index);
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
		Assert.Equal(DysonSphere.kMaxLayerCount, loaded.nrdPool[loaded.FindNode(DysonSphere.kMaxLayerCount, 1).rid].layerId);
	}
}
