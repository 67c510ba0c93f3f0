/*
 * Mirrors the power network into GPU buffers and draws it. RefreshPowerNodes walks the shared
 * powerSystem pools and builds one line record per connection and one disk record per node,
 * consumer and generator. It sizes the per-kind arrays and ComputeBuffers to the pools, uploads
 * them and binds each buffer to its material as _Buffer. RefreshPowerConsumers and Update redo
 * only consumer records or generator radii, reusing what the last full refresh built. The Draw
 * methods pass per-network values as _Powers and issue one procedural quad draw per record kind,
 * so Init must run first and a full refresh must come before partial refreshes or draws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x020000AE RID: 174
public class PowerSystemRenderer
{
	// Token: 0x06000C68 RID: 3176 RVA: 0x0009B764 File Offset: 0x00099964
	public void Init()
	{
		// connArr is a growable list, while the disk arrays stay null until RefreshPowerNodes
		// sizes them to the pools; their capacities start at 0 so the first refresh always
		// allocates them.
		this.connArr = new List<PowerConnRD>();
		this.nodeArr = null;
		this.consumerArr = null;
		this.genArr = null;
		this.nodeCursor = 0;
		this.consumerCursor = 0;
		this.genCursor = 0;
		this.connCapacity = 0;
		this.nodeCapacity = 0;
		this.consumerCapacity = 0;
		this.genCapacity = 0;
		// Only the connection buffer is allocated up front, with room for 1024 records.
		this.SetConnCapacity(1024);
		// Materials come from the shared built-in config; refreshes and draws bind buffers to
		// these exact instances.
		this.connMaterial = Configs.builtin.powerSystemConnMat;
		this.connMaterial2 = Configs.builtin.powerSystemConnMat2;
		this.nodeMaterial = Configs.builtin.powerSystemNodeMat;
		this.consumerMaterial = Configs.builtin.powerSystemConsumerMat;
		this.genMaterial = Configs.builtin.powerSystemGenMat;
	}

	// Token: 0x06000C69 RID: 3177 RVA: 0x0009B814 File Offset: 0x00099A14
	public void Free()
	{
		// Each GPU buffer is released before its reference is dropped, since Release is what frees
		// a ComputeBuffer's GPU memory.
		if (this.connArr != null)
		{
			this.connArr.Clear();
		}
		if (this.connBuffer != null)
		{
			this.connBuffer.Release();
		}
		if (this.nodeBuffer != null)
		{
			this.nodeBuffer.Release();
		}
		if (this.consumerBuffer != null)
		{
			this.consumerBuffer.Release();
		}
		if (this.genBuffer != null)
		{
			this.genBuffer.Release();
		}
		// After this everything is null and every capacity is 0, so Init must run again before any
		// refresh or draw.
		this.connArr = null;
		this.nodeArr = null;
		this.consumerArr = null;
		this.genArr = null;
		this.connBuffer = null;
		this.nodeBuffer = null;
		this.consumerBuffer = null;
		this.genBuffer = null;
		this.nodeCursor = 0;
		this.consumerCursor = 0;
		this.genCursor = 0;
		this.connCapacity = 0;
		this.nodeCapacity = 0;
		this.consumerCapacity = 0;
		this.genCapacity = 0;
		this.connMaterial = null;
		this.connMaterial2 = null;
		this.nodeMaterial = null;
		this.consumerMaterial = null;
		this.genMaterial = null;
	}

	// Token: 0x06000C6A RID: 3178 RVA: 0x0009B92A File Offset: 0x00099B2A
	public void SetConnCapacity(int newCapacity)
	{
		// The old buffer is released and a new empty one made; contents are not carried over, so
		// callers upload data afterwards.
		if (this.connBuffer != null)
		{
			this.connBuffer.Release();
		}
		// A 28-byte stride fits one connection record: netId plus the six float coordinates
		// written in RefreshPowerNodes, seven 4-byte values.
		this.connBuffer = new ComputeBuffer(newCapacity, 28);
		this.connCapacity = newCapacity;
	}

	// Token: 0x06000C6B RID: 3179 RVA: 0x0009B94D File Offset: 0x00099B4D
	public void SetNodeCapacity(int newCapacity)
	{
		// The CPU array is replaced by a new zeroed one, so earlier records are lost until the
		// next fill.
		this.nodeArr = new PowerDiskRD[newCapacity];
		if (this.nodeBuffer != null)
		{
			this.nodeBuffer.Release();
		}
		// A 20-byte stride fits one disk record: netId, x, y, z and r, five 4-byte values.
		this.nodeBuffer = new ComputeBuffer(newCapacity, 20);
		this.nodeCapacity = newCapacity;
	}

	// Token: 0x06000C6C RID: 3180 RVA: 0x0009B977 File Offset: 0x00099B77
	public void SetConsumerCapacity(int newCapacity)
	{
		this.consumerArr = new PowerDiskRD[newCapacity];
		if (this.consumerBuffer != null)
		{
			this.consumerBuffer.Release();
		}
		this.consumerBuffer = new ComputeBuffer(newCapacity, 20);
		this.consumerCapacity = newCapacity;
	}

	// Token: 0x06000C6D RID: 3181 RVA: 0x0009B9A1 File Offset: 0x00099BA1
	public void SetGenCapacity(int newCapacity)
	{
		this.genArr = new PowerDiskRD[newCapacity];
		if (this.genBuffer != null)
		{
			this.genBuffer.Release();
		}
		this.genBuffer = new ComputeBuffer(newCapacity, 20);
		this.genCapacity = newCapacity;
	}

	// Token: 0x06000C6E RID: 3182 RVA: 0x0009B9CC File Offset: 0x00099BCC
	public void RefreshPowerNodes()
	{
		// Pools are read live from powerSystem, which must be assigned before any refresh.
		PowerNetwork[] netPool = this.powerSystem.netPool;
		PowerNodeComponent[] nodePool = this.powerSystem.nodePool;
		PowerConsumerComponent[] consumerPool = this.powerSystem.consumerPool;
		PowerGeneratorComponent[] genPool = this.powerSystem.genPool;
		EntityData[] entityPool = this.powerSystem.factory.entityPool;
		// Connections are rebuilt from scratch on every call.
		this.connArr.Clear();
		PowerConnRD item = new PowerConnRD();
		for (int i = 0; i < netPool.Length; i++)
		{
			PowerNetwork powerNetwork = netPool[i];
			if (powerNetwork != null)
			{
				for (int j = 0; j < powerNetwork.nodes.Count; j++)
				{
					PowerNetworkStructures.Node node = powerNetwork.nodes[j];
					for (int k = 0; k < node.lines.Count; k++)
					{
						PowerNetworkStructures.Node node2 = node.lines[k];
						// The id comparison keeps one record per pair: a line seen from its
						// lower-id node is added and the same line seen from the other end is
						// skipped. Endpoints are both nodes' powerPoint positions, and netId is
						// the index i into netPool.
						if (node.id < node2.id)
						{
							item.netId = (uint)i;
							item.x0 = nodePool[node.id].powerPoint.x;
							item.y0 = nodePool[node.id].powerPoint.y;
							item.z0 = nodePool[node.id].powerPoint.z;
							item.x1 = nodePool[node2.id].powerPoint.x;
							item.y1 = nodePool[node2.id].powerPoint.y;
							item.z1 = nodePool[node2.id].powerPoint.z;
							this.connArr.Add(item);
						}
					}
				}
			}
		}
		// Cursors are copied so the loops below and the draw calls cover slots up to cursor minus
		// one of each pool.
		this.nodeCursor = this.powerSystem.nodeCursor;
		this.consumerCursor = this.powerSystem.consumerCursor;
		this.genCursor = this.powerSystem.genCursor;
		// Disk arrays follow pool lengths exactly, whether the pool grew or shrank, so indexing by
		// pool slot stays in range; a resize clears the array, which the loops below refill.
		if (this.nodeCapacity != nodePool.Length)
		{
			this.SetNodeCapacity(nodePool.Length);
		}
		if (this.consumerCapacity != consumerPool.Length)
		{
			this.SetConsumerCapacity(consumerPool.Length);
		}
		if (this.genCapacity != genPool.Length)
		{
			this.SetGenCapacity(genPool.Length);
		}
		// Growth doubles from the current capacity until it fits, with a floor of 1024: capacity
		// 1024 and 3000 connections give 2048, then 4096. From capacity 0, doubling stays 0 and
		// the floor lifts it to 1024 before doubling on. The connection buffer never shrinks here.
		if (this.connCapacity < this.connArr.Count)
		{
			int num = this.connCapacity;
			while (num < this.connArr.Count)
			{
				num *= 2;
				if (num < 0)
				{
					num = 1024;
					break;
				}
				if (num < 1024)
				{
					num = 1024;
				}
			}
			this.SetConnCapacity(num);
		}
		// Slot 0 is skipped and stays zero. A slot whose stored id differs from its index is
		// treated as unused and zeroed, r included, so stale entries of removed nodes are not
		// uploaded.
		for (int l = 1; l < this.nodeCursor; l++)
		{
			if (nodePool[l].id == l)
			{
				int entityId = nodePool[l].entityId;
				this.nodeArr[l].netId = (uint)nodePool[l].networkId;
				this.nodeArr[l].x = entityPool[entityId].pos.x;
				this.nodeArr[l].y = entityPool[entityId].pos.y;
				this.nodeArr[l].z = entityPool[entityId].pos.z;
				// Node disks sit at the entity position with a radius 0.3 below coverRadius: a
				// coverRadius of 10 gives 9.7.
				this.nodeArr[l].r = nodePool[l].coverRadius - 0.3f;
			}
			else
			{
				this.nodeArr[l].netId = 0U;
				this.nodeArr[l].x = 0f;
				this.nodeArr[l].y = 0f;
				this.nodeArr[l].z = 0f;
				this.nodeArr[l].r = 0f;
			}
		}
		for (int m = 1; m < this.consumerCursor; m++)
		{
			if (consumerPool[m].id == m)
			{
				this.consumerArr[m].netId = (uint)consumerPool[m].networkId;
				this.consumerArr[m].x = consumerPool[m].plugPos.x;
				this.consumerArr[m].y = consumerPool[m].plugPos.y;
				this.consumerArr[m].z = consumerPool[m].plugPos.z;
				// Consumers get a fixed radius of 0.4 at their plug position.
				this.consumerArr[m].r = 0.4f;
			}
			else
			{
				this.consumerArr[m].netId = 0U;
				this.consumerArr[m].x = 0f;
				this.consumerArr[m].y = 0f;
				this.consumerArr[m].z = 0f;
				this.consumerArr[m].r = 0f;
			}
		}
		for (int n = 1; n < this.genCursor; n++)
		{
			if (genPool[n].id == n)
			{
				// Generators are placed at the powerPoint of their entity's power node, found
				// through entityPool.powerNodeId.
				int powerNodeId = entityPool[genPool[n].entityId].powerNodeId;
				this.genArr[n].netId = (uint)genPool[n].networkId;
				this.genArr[n].x = nodePool[powerNodeId].powerPoint.x;
				this.genArr[n].y = nodePool[powerNodeId].powerPoint.y;
				this.genArr[n].z = nodePool[powerNodeId].powerPoint.z;
				// Radius is 0.6 when capacityCurrentTick is positive and 0 otherwise;
				// UpdateGenerators recomputes only this value.
				this.genArr[n].r = ((genPool[n].capacityCurrentTick > 0L) ? 0.6f : 0f);
			}
			else
			{
				this.genArr[n].netId = 0U;
				this.genArr[n].x = 0f;
				this.genArr[n].y = 0f;
				this.genArr[n].z = 0f;
				this.genArr[n].r = 0f;
			}
		}
		// All four arrays are uploaded and rebound, because a resized buffer is a new object and
		// the materials would otherwise still hold the released one.
		this.connBuffer.SetData<PowerConnRD>(this.connArr);
		this.nodeBuffer.SetData(this.nodeArr);
		this.consumerBuffer.SetData(this.consumerArr);
		this.genBuffer.SetData(this.genArr);
		this.connMaterial.SetBuffer("_Buffer", this.connBuffer);
		this.connMaterial2.SetBuffer("_Buffer", this.connBuffer);
		this.nodeMaterial.SetBuffer("_Buffer", this.nodeBuffer);
		this.consumerMaterial.SetBuffer("_Buffer", this.consumerBuffer);
		this.genMaterial.SetBuffer("_Buffer", this.genBuffer);
	}

	// Token: 0x06000C6F RID: 3183 RVA: 0x0009C1AC File Offset: 0x0009A3AC
	public void RefreshPowerConsumers()
	{
		// Only consumer records are rebuilt; connections, nodes and generators are re-uploaded
		// from what RefreshPowerNodes left, so it must have run once, and node or generator pool
		// size changes are not picked up here.
		PowerConsumerComponent[] consumerPool = this.powerSystem.consumerPool;
		this.consumerCursor = this.powerSystem.consumerCursor;
		if (this.consumerCapacity != consumerPool.Length)
		{
			this.SetConsumerCapacity(consumerPool.Length);
		}
		for (int i = 1; i < this.consumerCursor; i++)
		{
			if (consumerPool[i].id == i)
			{
				this.consumerArr[i].netId = (uint)consumerPool[i].networkId;
				this.consumerArr[i].x = consumerPool[i].plugPos.x;
				this.consumerArr[i].y = consumerPool[i].plugPos.y;
				this.consumerArr[i].z = consumerPool[i].plugPos.z;
				this.consumerArr[i].r = 0.4f;
			}
			else
			{
				this.consumerArr[i].netId = 0U;
				this.consumerArr[i].x = 0f;
				this.consumerArr[i].y = 0f;
				this.consumerArr[i].z = 0f;
				this.consumerArr[i].r = 0f;
			}
		}
		// The consumer buffer may have just been replaced, so every buffer is uploaded and rebound
		// as in RefreshPowerNodes.
		this.connBuffer.SetData<PowerConnRD>(this.connArr);
		this.nodeBuffer.SetData(this.nodeArr);
		this.consumerBuffer.SetData(this.consumerArr);
		this.genBuffer.SetData(this.genArr);
		this.connMaterial.SetBuffer("_Buffer", this.connBuffer);
		this.connMaterial2.SetBuffer("_Buffer", this.connBuffer);
		this.nodeMaterial.SetBuffer("_Buffer", this.nodeBuffer);
		this.consumerMaterial.SetBuffer("_Buffer", this.consumerBuffer);
		this.genMaterial.SetBuffer("_Buffer", this.genBuffer);
	}

	// Token: 0x06000C70 RID: 3184 RVA: 0x0009C414 File Offset: 0x0009A614
	private void UpdateGenerators()
	{
		// Only r changes, using the genCursor from the last full refresh, so a generator added or
		// moved since then keeps its old record.
		PowerGeneratorComponent[] genPool = this.powerSystem.genPool;
		for (int i = 1; i < this.genCursor; i++)
		{
			if (genPool[i].id == i)
			{
				this.genArr[i].r = ((genPool[i].capacityCurrentTick > 0L) ? 0.6f : 0f);
			}
			else
			{
				this.genArr[i].r = 0f;
			}
		}
		// Only the generator buffer is uploaded; its material already holds this buffer unless a
		// resize happened.
		this.genBuffer.SetData(this.genArr);
	}

	// Token: 0x06000C71 RID: 3185 RVA: 0x0009C4A7 File Offset: 0x0009A6A7
	public void Update()
	{
		// Per-frame work is limited to generator radii.
		this.UpdateGenerators();
	}

	// Token: 0x06000C72 RID: 3186 RVA: 0x0009C4B0 File Offset: 0x0009A6B0
	public void DrawArcs()
	{
		// Array.Copy moves networkServes.Length entries into the 1000-slot networkPowers array, so
		// networkServes must hold at most 1000 entries; the result goes to the shader as _Powers,
		// one float per network index.
		Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
		if (this.connArr.Count > 0)
		{
			this.connMaterial.SetBuffer("_Buffer", this.connBuffer);
			this.connMaterial.SetFloatArray("_Powers", this.networkPowers);
			// SetPass binds the material's first pass for the DrawProcedural call that follows.
			this.connMaterial.SetPass(0);
			// Four vertices per connection record make one quad each: 10 connections issue 40
			// vertices.
			Graphics.DrawProcedural(MeshTopology.Quads, this.connArr.Count * 4, 1);
		}
	}

	// Token: 0x06000C73 RID: 3187 RVA: 0x0009C544 File Offset: 0x0009A744
	public void DrawConnections()
	{
		// Same draw as DrawArcs, using the second connection material.
		Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
		if (this.connArr.Count > 0)
		{
			this.connMaterial2.SetBuffer("_Buffer", this.connBuffer);
			this.connMaterial2.SetFloatArray("_Powers", this.networkPowers);
			this.connMaterial2.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Quads, this.connArr.Count * 4, 1);
		}
	}

	// Token: 0x06000C74 RID: 3188 RVA: 0x0009C5D8 File Offset: 0x0009A7D8
	public void DrawDisks()
	{
		Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
		this.nodeMaterial.SetBuffer("_Buffer", this.nodeBuffer);
		this.genMaterial.SetBuffer("_Buffer", this.genBuffer);
		// A cursor of 1 leaves only slot 0, which is never filled, so nothing is drawn. The vertex
		// count covers slots 0 up to cursor minus one, and unused slots carry r 0.
		if (this.nodeCursor > 1)
		{
			this.nodeMaterial.SetFloatArray("_Powers", this.networkPowers);
			this.nodeMaterial.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Quads, this.nodeCursor * 4, 1);
		}
		if (this.genCursor > 1)
		{
			this.genMaterial.SetFloatArray("_Powers", this.networkPowers);
			this.genMaterial.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Quads, this.genCursor * 4, 1);
		}
	}

	// Token: 0x06000C75 RID: 3189 RVA: 0x0009C6D8 File Offset: 0x0009A8D8
	public void DrawConsumers()
	{
		Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
		// Same guard and quad count as DrawDisks, over consumer records.
		if (this.consumerCursor > 1)
		{
			this.consumerMaterial.SetBuffer("_Buffer", this.consumerBuffer);
			this.consumerMaterial.SetFloatArray("_Powers", this.networkPowers);
			this.consumerMaterial.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Quads, this.consumerCursor * 4, 1);
		}
	}

	// Token: 0x0400055E RID: 1374
	public static bool forceArcsOff = false;

	// Token: 0x0400055F RID: 1375
	public static bool forceLinesOn = false;

	// Token: 0x04000560 RID: 1376
	public static bool forceDisksOn = false;

	// Token: 0x04000561 RID: 1377
	public static bool forceConsumersOn = false;

	// Token: 0x04000562 RID: 1378
	public static bool powerGraphOn = false;

	// Token: 0x04000563 RID: 1379
	public PowerSystem powerSystem;

	// Token: 0x04000564 RID: 1380
	private float[] networkPowers = new float[1000];

	// Token: 0x04000565 RID: 1381
	public List<PowerConnRD> connArr;

	// Token: 0x04000566 RID: 1382
	public PowerDiskRD[] nodeArr;

	// Token: 0x04000567 RID: 1383
	public PowerDiskRD[] consumerArr;

	// Token: 0x04000568 RID: 1384
	public PowerDiskRD[] genArr;

	// Token: 0x04000569 RID: 1385
	public ComputeBuffer connBuffer;

	// Token: 0x0400056A RID: 1386
	public ComputeBuffer nodeBuffer;

	// Token: 0x0400056B RID: 1387
	public ComputeBuffer consumerBuffer;

	// Token: 0x0400056C RID: 1388
	public ComputeBuffer genBuffer;

	// Token: 0x0400056D RID: 1389
	private int nodeCursor;

	// Token: 0x0400056E RID: 1390
	private int consumerCursor;

	// Token: 0x0400056F RID: 1391
	private int genCursor;

	// Token: 0x04000570 RID: 1392
	public int connCapacity;

	// Token: 0x04000571 RID: 1393
	public int nodeCapacity;

	// Token: 0x04000572 RID: 1394
	public int consumerCapacity;

	// Token: 0x04000573 RID: 1395
	public int genCapacity;

	// Token: 0x04000574 RID: 1396
	private Material connMaterial;

	// Token: 0x04000575 RID: 1397
	private Material connMaterial2;

	// Token: 0x04000576 RID: 1398
	private Material nodeMaterial;

	// Token: 0x04000577 RID: 1399
	private Material consumerMaterial;

	// Token: 0x04000578 RID: 1400
	private Material genMaterial;
}
