/*
 * Keeps one layer of a Dyson sphere as three id-indexed pools: nodes, frames and shells. Each pool
 * has a cursor, a capacity and a stack of freed ids. Creation methods take an id, fill the pooled
 * object, link it to its neighbours and refresh the sphere's auto-node and model state. Removals
 * unlink the object, free it, push its id and spill solar sails into the swarm. Export and Import
 * write and read the same field sequence, and GameTick turns the layer and asks full nodes to
 * build cell points. ResetNew or Import must allocate the pools before any creation call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DysonSphereLayer
{
	/// <summary>
	/// Takes gameData and starData from the sphere at construction, so the sphere must already hold
	/// them when the layer is built.
	/// </summary>
	public DysonSphereLayer(DysonSphere _dysonSphere)
	{
		this.dysonSphere = _dysonSphere;
		this.gameData = this.dysonSphere.gameData;
		this.starData = this.dysonSphere.starData;
	}

	///<summary>Node count</summary>
	public int nodeCount => this.nodeCursor - this.nodeRecycleCursor - 1;

	///<summary>Frame count</summary>
	public int frameCount => this.frameCursor - this.frameRecycleCursor - 1;

	///<summary>Shell count</summary>
	public int shellCount => this.shellCursor - this.shellRecycleCursor - 1;

	/// <summary>
	/// Resets the orbit and cursors without allocating arrays; cursors start at 1 because id 0
	/// marks an empty slot.
	/// </summary>
	public void Init()
	{
		this.id = 0;
		this.orbitRadius = 10000f;
		this.orbitRotation = Quaternion.identity;
		this.orbitAngularSpeed = 1.0f;
		this.currentAngle = 0f;
		this.nodeCursor = 1;
		this.frameCursor = 1;
		this.shellCursor = 1;
		this.nodeRecycleCursor = 0;
		this.frameRecycleCursor = 0;
		this.shellRecycleCursor = 0;
	}

	/// <summary>
	/// Allocates 64-slot pools; the capacity setters copy any existing pool contents up to the
	/// smaller size.
	/// </summary>
	public void ResetNew()
	{
		this.SetNodeCapacity(64);
		this.SetFrameCapacity(64);
		this.SetShellCapacity(64);
	}

	public void Export(BinaryWriter w)
	{
		// Leading zero int that Import reads and discards.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.orbitRadius);
		w.Write(this.orbitRotation.x);
		w.Write(this.orbitRotation.y);
		w.Write(this.orbitRotation.z);
		w.Write(this.orbitRotation.w);
		w.Write(this.orbitAngularSpeed);
		w.Write(this.currentAngle);
		w.Write(this.currentRotation.x);
		w.Write(this.currentRotation.y);
		w.Write(this.currentRotation.z);
		w.Write(this.currentRotation.w);
		w.Write(this.nextRotation.x);
		w.Write(this.nextRotation.y);
		w.Write(this.nextRotation.z);
		w.Write(this.nextRotation.w);
		w.Write(this.gridMode);
		w.Write(this.nodeCapacity);
		w.Write(this.nodeCursor);
		w.Write(this.nodeRecycleCursor);
		// For slots 1 to cursor - 1, a slot is written as its id followed by the object's data
		// only when it holds an object whose id equals the index; otherwise a single 0 is written,
		// so Import can walk the same range.
		for (int i = 1; i < this.nodeCursor; i++)
		{
			if (this.nodePool[i] != null && this.nodePool[i].id == i)
			{
				w.Write(i);
				this.nodePool[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		// The free-id stack is written bottom to top, so Import restores the same pop order.
		for (int j = 0; j < this.nodeRecycleCursor; j++)
		{
			w.Write(this.nodeRecycle[j]);
		}
		w.Write(this.frameCapacity);
		w.Write(this.frameCursor);
		w.Write(this.frameRecycleCursor);
		for (int k = 1; k < this.frameCursor; k++)
		{
			if (this.framePool[k] != null && this.framePool[k].id == k)
			{
				w.Write(k);
				this.framePool[k].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int l = 0; l < this.frameRecycleCursor; l++)
		{
			w.Write(this.frameRecycle[l]);
		}
		w.Write(this.shellCapacity);
		w.Write(this.shellCursor);
		w.Write(this.shellRecycleCursor);
		for (int m = 1; m < this.shellCursor; m++)
		{
			if (this.shellPool[m] != null && this.shellPool[m].id == m)
			{
				w.Write(m);
				this.shellPool[m].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int n = 0; n < this.shellRecycleCursor; n++)
		{
			w.Write(this.shellRecycle[n]);
		}
	}

	/// <summary>
	/// Must read fields in exactly the order Export writes them; nodes, frames and shells are
	/// restored in that order, each as capacity, cursor, recycle cursor, slots and recycle stack.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.orbitRadius = r.ReadSingle();
		this.orbitRotation.x = r.ReadSingle();
		this.orbitRotation.y = r.ReadSingle();
		this.orbitRotation.z = r.ReadSingle();
		this.orbitRotation.w = r.ReadSingle();
		this.orbitAngularSpeed = r.ReadSingle();
		this.currentAngle = r.ReadSingle();
		this.currentRotation.x = r.ReadSingle();
		this.currentRotation.y = r.ReadSingle();
		this.currentRotation.z = r.ReadSingle();
		this.currentRotation.w = r.ReadSingle();
		this.nextRotation.x = r.ReadSingle();
		this.nextRotation.y = r.ReadSingle();
		this.nextRotation.z = r.ReadSingle();
		this.nextRotation.w = r.ReadSingle();
		this.gridMode = r.ReadInt32();
		// Ensures the arrays exist before each setter resizes them to the saved capacity.
		this.ResetNew();
		int capacity = r.ReadInt32();
		this.SetNodeCapacity(capacity);
		this.nodeCursor = r.ReadInt32();
		this.nodeRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.nodeCursor; i++)
		{
			int savedNodeId = r.ReadInt32();
			if (savedNodeId != 0)
			{
				// A slot whose saved or imported id differs from its index stops the import with
				// an exception, leaving earlier slots already filled.
				Assert.True(savedNodeId == i);
				DysonNode dysonNode = new DysonNode();
				dysonNode.Import(r);
				Assert.True(dysonNode.id == i);
				if (dysonNode.id != i || savedNodeId != i)
				{
					throw new Exception("node id doesn't match!");
				}
				this.nodePool[i] = dysonNode;
			}
		}
		for (int j = 0; j < this.nodeRecycleCursor; j++)
		{
			this.nodeRecycle[j] = r.ReadInt32();
		}
		capacity = r.ReadInt32();
		this.SetFrameCapacity(capacity);
		this.frameCursor = r.ReadInt32();
		this.frameRecycleCursor = r.ReadInt32();
		for (int k = 1; k < this.frameCursor; k++)
		{
			int savedFrameId = r.ReadInt32();
			if (savedFrameId != 0)
			{
				Assert.True(savedFrameId == k);
				DysonFrame dysonFrame = new DysonFrame();
				dysonFrame.Import(r, this.dysonSphere);
				Assert.True(dysonFrame.id == k);
				if (dysonFrame.id != k || savedFrameId != k)
				{
					throw new Exception("frame id doesn't match!");
				}
				this.framePool[k] = dysonFrame;
			}
		}
		for (int l = 0; l < this.frameRecycleCursor; l++)
		{
			this.frameRecycle[l] = r.ReadInt32();
		}
		capacity = r.ReadInt32();
		this.SetShellCapacity(capacity);
		this.shellCursor = r.ReadInt32();
		this.shellRecycleCursor = r.ReadInt32();
		for (int m = 1; m < this.shellCursor; m++)
		{
			int savedShellId = r.ReadInt32();
			if (savedShellId != 0)
			{
				Assert.True(savedShellId == m);
				// Shells are constructed with this layer before reading their data, as in
				// NewDysonShell.
				DysonShell dysonShell = new DysonShell(this);
				dysonShell.Import(r, this.dysonSphere);
				Assert.True(dysonShell.id == m);
				if (dysonShell.id != m || savedShellId != m)
				{
					throw new Exception("shell id doesn't match!");
				}
				this.shellPool[m] = dysonShell;
			}
		}
		for (int n = 0; n < this.shellRecycleCursor; n++)
		{
			this.shellRecycle[n] = r.ReadInt32();
		}
		// RecalcSpReq is rerun elsewhere when a node's frames change and RecalcCpReq when its
		// shells change, so both run here only after all three pools are loaded.
		for (int p = 1; p < this.nodeCursor; p++)
		{
			if (this.nodePool[p] != null && this.nodePool[p].id == p)
			{
				this.nodePool[p].RecalcSpReq();
				this.nodePool[p].RecalcCpReq();
			}
		}
	}

	/// <summary>
	/// Frees each non-null pooled object, drops all arrays and resets cursors to 1 and capacities
	/// to 0; ResetNew or Import is needed before the layer can create objects again.
	/// </summary>
	public void Free()
	{
		this.id = 0;
		for (int i = 1; i < this.nodeCursor; i++)
		{
			if (this.nodePool[i] != null)
			{
				this.nodePool[i].Free();
				this.nodePool[i] = null;
			}
		}
		this.nodePool = null;
		this.nodeCursor = 1;
		this.nodeCapacity = 0;
		this.nodeRecycle = null;
		this.nodeRecycleCursor = 0;
		for (int j = 1; j < this.frameCursor; j++)
		{
			if (this.framePool[j] != null)
			{
				this.framePool[j].Free();
				this.framePool[j] = null;
			}
		}
		this.framePool = null;
		this.frameCursor = 1;
		this.frameCapacity = 0;
		this.frameRecycle = null;
		this.frameRecycleCursor = 0;
		for (int k = 1; k < this.shellCursor; k++)
		{
			if (this.shellPool[k] != null)
			{
				this.shellPool[k].Free();
				this.shellPool[k] = null;
			}
		}
		this.shellPool = null;
		this.shellCursor = 1;
		this.shellCapacity = 0;
		this.shellRecycle = null;
		this.shellRecycleCursor = 0;
	}

	public VectorLF3 NodeUPos(DysonNode node)
	{
		// Node positions are layer-local; they are turned by the current rotation and offset by
		// the star's uPosition.
		return this.starData.uPosition + Maths.QRotate(this.currentRotation, node.pos);
	}

	public VectorLF3 NodeEnterUPos(DysonNode node)
	{
		// Same direction as the node, but at 335 beyond orbitRadius; with orbitRadius 10000 the
		// point lies 10335 from the star.
		return this.starData.uPosition + Maths.QRotate(this.currentRotation, node.pos.normalized * (this.orbitRadius + 335f));
	}

	public VectorLF3 NodeSlotUPos(DysonNode node)
	{
		// Like NodeEnterUPos but 35 beyond orbitRadius, e.g. 10035 for a radius of 10000.
		return this.starData.uPosition + Maths.QRotate(this.currentRotation, node.pos.normalized * (this.orbitRadius + 35f));
	}

	public Quaternion NodeURot(DysonNode node)
	{
		// Faces along the node's direction from the star, turned into the layer's current
		// orientation.
		return this.currentRotation * Quaternion.LookRotation(node.pos);
	}

	///<summary>Gross radius of the layer</summary>
	public float grossRadius => this.orbitRadius;

	public long energyGenCurrentTick { get; set; }

	/// <summary>
	/// Replaces both arrays; pool entries are copied up to the smaller of the old and new capacity,
	/// so growing 64 to 128 copies 64 entries. The recycle array starts empty, and NewDysonNode
	/// only grows the pool when the recycle stack is empty.
	/// </summary>
	private void SetNodeCapacity(int newCapacity)
	{
		DysonNode[] oldPool = this.nodePool;
		this.nodePool = new DysonNode[newCapacity];
		this.nodeRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.nodePool, (newCapacity > this.nodeCapacity) ? this.nodeCapacity : newCapacity);
		}
		this.nodeCapacity = newCapacity;
	}

	/// <summary>
	/// Ids come from the recycle stack first, last freed first reused; otherwise the cursor
	/// advances.
	/// </summary>
	public int NewDysonNode(int protoId, Vector3 pos)
	{
		int nodeId;
		if (this.nodeRecycleCursor > 0)
		{
			nodeId = this.nodeRecycle[--this.nodeRecycleCursor];
		}
		else
		{
			nodeId = this.nodeCursor++;
			// An id equal to capacity would be one past the array end, so capacity doubles before
			// the slot is touched; e.g. capacity 64 and cursor 64 give id 64 and capacity 128.
			if (nodeId == this.nodeCapacity)
			{
				this.SetNodeCapacity(this.nodeCapacity * 2);
			}
		}
		// A slot may still hold an object; it is cleared with SetEmpty rather than replaced.
		if (this.nodePool[nodeId] == null)
		{
			this.nodePool[nodeId] = new DysonNode();
		}
		else
		{
			this.nodePool[nodeId].SetEmpty();
		}
		this.nodePool[nodeId].id = nodeId;
		this.nodePool[nodeId].protoId = protoId;
		this.nodePool[nodeId].layerId = this.id;
		this.nodePool[nodeId].pos = pos;
		this.nodePool[nodeId].reserved = false;
		this.nodePool[nodeId].sp = 0;
		// New nodes start empty with an sp limit of 30.
		this.nodePool[nodeId].spMax = 30;
		this.nodePool[nodeId].RecalcSpReq();
		this.nodePool[nodeId].RecalcCpReq();
		// Each node or frame change registers or removes render data, refreshes the auto-node
		// choice and rebuilds models, in this order.
		this.dysonSphere.AddDysonNodeRData(this.nodePool[nodeId], true);
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
		return nodeId;
	}

	/// <summary>
	/// The slot must hold an object, since its id is read first; id 0 means the slot is already
	/// empty and nothing happens.
	/// </summary>
	public void RemoveDysonNode(int nodeId)
	{
		if (this.nodePool[nodeId].id == 0)
		{
			return;
		}
		// Position, sail count and velocity are captured before the node is freed. The velocity is
		// the tangential speed of spinning about the y axis, with orbitAngularSpeed converted from
		// degrees to radians.
		Vector3 nodePos = this.currentRotation * this.nodePool[nodeId].pos;
		// Four sails per sp point, so a full node with sp 30 spills 120 sails.
		int sailCount = this.nodePool[nodeId].sp * 4;
		Vector3 nodeVel = this.currentRotation * (Vector3.Cross(this.nodePool[nodeId].pos, Vector3.up) * this.orbitAngularSpeed * 0.0174532924f);
		this.dysonSphere.swarm.OnNodeRemove(this.id, nodeId);
		this.dysonSphere.RemoveAutoNode(this.nodePool[nodeId]);
		this.dysonSphere.RemoveNodeRocket(this.nodePool[nodeId]);
		this.dysonSphere.RemoveDysonNodeRData(this.nodePool[nodeId]);
		this.nodePool[nodeId].Free();
		this.nodePool[nodeId] = null;
		this.nodeRecycle[this.nodeRecycleCursor++] = nodeId;
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
		// Sails live solarSailLife times 60 ticks past now; the 0.1 keeps float rounding from
		// truncating one tick off a whole number.
		int sailLife = (int)((float)GameMain.history.solarSailLife * 60f + 0.1f);
		long gameTick = GameMain.gameTick;
		long time = gameTick + (long)sailLife;
		// Seeding from the id makes the scatter repeatable for a given id; SphericNormal advances
		// the seed by ref on each call.
		int seed = nodeId;
		for (int i = 0; i < sailCount; i++)
		{
			Vector3 sailPos = nodePos + (Vector3)RandomTable.SphericNormal(ref seed, 80.0);
			Vector3 sailVel = nodeVel + (Vector3)RandomTable.SphericNormal(ref seed, 1.5);
			DysonSail sail = new DysonSail();
			sail.px = sailPos.x;
			sail.py = sailPos.y;
			sail.pz = sailPos.z;
			sail.vx = sailVel.x;
			sail.vy = sailVel.y;
			sail.vz = sailVel.z;
			sail.gs = 1f;
			this.dysonSphere.swarm.AddSolarSail(sail, 1, time);
		}
	}

	private void SetFrameCapacity(int newCapacity)
	{
		DysonFrame[] oldPool = this.framePool;
		this.framePool = new DysonFrame[newCapacity];
		this.frameRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.framePool, (newCapacity > this.frameCapacity) ? this.frameCapacity : newCapacity);
		}
		this.frameCapacity = newCapacity;
	}

	/// <summary>
	/// Returns 0 without creating anything for out-of-range ids, empty slots, a node joined to
	/// itself, or a pair already linked. The uint casts also reject negatives, e.g. -1 becomes
	/// 4294967295.
	/// </summary>
	public int NewDysonFrame(int protoId, int nodeAId, int nodeBId, bool euler)
	{
		if ((uint)nodeAId >= (uint)this.nodeCursor)
		{
			return 0;
		}
		if ((uint)nodeBId >= (uint)this.nodeCursor)
		{
			return 0;
		}
		DysonNode nodeA = this.nodePool[nodeAId];
		DysonNode nodeB = this.nodePool[nodeBId];
		if (nodeA == null || nodeB == null)
		{
			return 0;
		}
		if (nodeA == nodeB)
		{
			return 0;
		}
		if (DysonNode.FrameBetween(nodeA, nodeB) != null)
		{
			return 0;
		}
		int frameId;
		if (this.frameRecycleCursor > 0)
		{
			frameId = this.frameRecycle[--this.frameRecycleCursor];
		}
		else
		{
			frameId = this.frameCursor++;
			if (frameId == this.frameCapacity)
			{
				this.SetFrameCapacity(this.frameCapacity * 2);
			}
		}
		if (this.framePool[frameId] == null)
		{
			this.framePool[frameId] = new DysonFrame();
		}
		else
		{
			this.framePool[frameId].SetEmpty();
		}
		this.framePool[frameId].id = frameId;
		this.framePool[frameId].layerId = this.id;
		// Frame prototype ids are offset past the node prototype count.
		this.framePool[frameId].protoId = protoId + DysonSphereSegmentRenderer.nodeProtoCount;
		this.framePool[frameId].reserved = false;
		this.framePool[frameId].nodeA = nodeA;
		this.framePool[frameId].nodeB = nodeB;
		this.framePool[frameId].euler = euler;
		this.framePool[frameId].spA = 0;
		this.framePool[frameId].spB = 0;
		// Ten sp per segment, e.g. 6 segments give an spMax of 60.
		this.framePool[frameId].spMax = this.framePool[frameId].segCount * 10;
		// Contains guards keep a reused object from being listed twice on a node.
		if (!nodeA.frames.Contains(this.framePool[frameId]))
		{
			nodeA.frames.Add(this.framePool[frameId]);
		}
		if (!nodeB.frames.Contains(this.framePool[frameId]))
		{
			nodeB.frames.Add(this.framePool[frameId]);
		}
		// A node's sp requirement depends on its frames, so both ends are recalculated.
		nodeA.RecalcSpReq();
		nodeB.RecalcSpReq();
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
		return frameId;
	}

	/// <summary>
	/// Like RemoveDysonNode, an empty slot returns early; the slot must not be null.
	/// </summary>
	public void RemoveDysonFrame(int frameId)
	{
		if (this.framePool[frameId].id == 0)
		{
			return;
		}
		int sailLife = (int)((float)GameMain.history.solarSailLife * 60f + 0.1f);
		long gameTick = GameMain.gameTick;
		long time = gameTick + (long)sailLife;
		int seed = frameId;
		DysonFrame dysonFrame = this.framePool[frameId];
		Vector3 posA = dysonFrame.nodeA.pos;
		Vector3 posB = dysonFrame.nodeB.pos;
		int segCount = dysonFrame.segCount;
		Vector3 segEnd = posA;
		for (int i = 0; i < segCount; i++)
		{
			// t runs from 1/segCount to 1, and segEnd carries over, so each step spans the
			// previous end to the next point; euler picks Elerp over Slerp.
			float t = (float)(i + 1) / (float)segCount;
			Vector3 prevPoint = segEnd;
			segEnd = (dysonFrame.euler ? Maths.Elerp(posA, posB, t) : Vector3.Slerp(posA, posB, t));
			Vector3 nextPoint = segEnd;
			Vector3 midPoint = (prevPoint + nextPoint) * 0.5f;
			// spA fills segments from the A end in steps of 10 and spB from the B end. With 4
			// segments and spA 25, segments 0 and 1 get 1, segment 2 gets 0.5 and segment 3 gets
			// 0.
			float fillA = Mathf.Clamp01((float)dysonFrame.spA / 10f - (float)i);
			float fillB = Mathf.Clamp01((float)dysonFrame.spB / 10f - (float)(segCount - i - 1));
			Vector3 segPos = this.currentRotation * midPoint;
			Vector3 segVel = this.currentRotation * (Vector3.Cross(midPoint, Vector3.up) * this.orbitAngularSpeed * 0.0174532924f);
			// Forty sails per fully built segment; half-filled segment 2 above yields 20.
			int sailCount = Mathf.RoundToInt((fillA + fillB) * 10f * 4f);
			for (int j = 0; j < sailCount; j++)
			{
				Vector3 sailPos = segPos + (Vector3)RandomTable.SphericNormal(ref seed, 40.0);
				Vector3 sailVel = segVel + (Vector3)RandomTable.SphericNormal(ref seed, 1.0);
				DysonSail sail = new DysonSail();
				sail.px = sailPos.x;
				sail.py = sailPos.y;
				sail.pz = sailPos.z;
				sail.vx = sailVel.x;
				sail.vy = sailVel.y;
				sail.vz = sailVel.z;
				sail.gs = 1f;
				this.dysonSphere.swarm.AddSolarSail(sail, 1, time);
			}
		}
		// Unlinks the frame from both nodes and recalculates their sp needs before freeing it.
		this.framePool[frameId].nodeA.frames.Remove(this.framePool[frameId]);
		this.framePool[frameId].nodeB.frames.Remove(this.framePool[frameId]);
		this.framePool[frameId].nodeA.RecalcSpReq();
		this.framePool[frameId].nodeB.RecalcSpReq();
		this.framePool[frameId].Free();
		this.framePool[frameId] = null;
		this.frameRecycle[this.frameRecycleCursor++] = frameId;
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
	}

	private void SetShellCapacity(int newCapacity)
	{
		DysonShell[] oldPool = this.shellPool;
		this.shellPool = new DysonShell[newCapacity];
		this.shellRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.shellPool, (newCapacity > this.shellCapacity) ? this.shellCapacity : newCapacity);
		}
		this.shellCapacity = newCapacity;
	}

	/// <summary>
	/// Returns 0 unless at least three ids are given and every consecutive pair, including last
	/// back to first, is in range and already joined by a frame.
	/// </summary>
	public int NewDysonShell(int protoId, List<int> nodeIds)
	{
		if (nodeIds == null)
		{
			return 0;
		}
		if (nodeIds.Count < 3)
		{
			return 0;
		}
		for (int i = 0; i < nodeIds.Count; i++)
		{
			int index = nodeIds[i % nodeIds.Count];
			int index2 = nodeIds[(i + 1) % nodeIds.Count];
			if ((uint)index >= (uint)this.nodeCursor)
			{
				return 0;
			}
			if ((uint)index2 >= (uint)this.nodeCursor)
			{
				return 0;
			}
			if (DysonNode.FrameBetween(this.nodePool[index], this.nodePool[index2]) == null)
			{
				return 0;
			}
		}
		int shellId;
		if (this.shellRecycleCursor > 0)
		{
			shellId = this.shellRecycle[--this.shellRecycleCursor];
		}
		else
		{
			shellId = this.shellCursor++;
			if (shellId == this.shellCapacity)
			{
				this.SetShellCapacity(this.shellCapacity * 2);
			}
		}
		if (this.shellPool[shellId] == null)
		{
			this.shellPool[shellId] = new DysonShell(this);
		}
		else
		{
			this.shellPool[shellId].SetEmpty();
		}
		this.shellPool[shellId].id = shellId;
		this.shellPool[shellId].layerId = this.id;
		this.shellPool[shellId].protoId = protoId;
		// Seed mixes layer and shell id, e.g. layer 2 shell 7 gives 20007.
		this.shellPool[shellId].randSeed = this.id * 10000 + shellId;
		for (int j = 0; j < nodeIds.Count; j++)
		{
			DysonNode node = this.nodePool[nodeIds[j % nodeIds.Count]];
			DysonNode nextNode = this.nodePool[nodeIds[(j + 1) % nodeIds.Count]];
			DysonFrame frame = DysonNode.FrameBetween(node, nextNode);
			List<Vector3> segments = frame.GetSegments();
			// Each frame's segment points are walked forward when node is the frame's nodeA and
			// backward otherwise. The last point is skipped, since the next edge starts with it: a
			// frame with 4 points adds 3, so corners appear once in the loop.
			if (node == frame.nodeA)
			{
				for (int k = 0; k < segments.Count - 1; k++)
				{
					this.shellPool[shellId].polygon.Add(segments[k]);
				}
			}
			else
			{
				for (int k = segments.Count - 1; k >= 1; k--)
				{
					this.shellPool[shellId].polygon.Add(segments[k]);
				}
			}
			// Set before Add, so the value is the node's index in nodes; a repeated node id keeps
			// the later index.
			this.shellPool[shellId].nodeIndexMap[nodeIds[j % nodeIds.Count]] = this.shellPool[shellId].nodes.Count;
			this.shellPool[shellId].nodes.Add(node);
			this.shellPool[shellId].frames.Add(frame);
			if (!node.shells.Contains(this.shellPool[shellId]))
			{
				node.shells.Add(this.shellPool[shellId]);
			}
		}
		// Geometry is built only after the polygon, nodes and frames are complete; each node's cp
		// requirement then reflects the new shell.
		this.shellPool[shellId].GenerateGeometry();
		foreach (DysonNode shellNode in this.shellPool[shellId].nodes)
		{
			shellNode.RecalcCpReq();
		}
		return shellId;
	}

	/// <summary>
	/// An empty slot returns early; the slot must not be null.
	/// </summary>
	public void RemoveDysonShell(int shellId)
	{
		if (this.shellPool[shellId].id == 0)
		{
			return;
		}
		int sailLife = (int)((float)GameMain.history.solarSailLife * 60f + 0.1f);
		long gameTick = GameMain.gameTick;
		long time = gameTick + (long)sailLife;
		DysonShell dysonShell = this.shellPool[shellId];
		int seed = shellId;
		for (int i = 0; i < dysonShell.vertexCount; i++)
		{
			// Each vertex with a cp value above 0.5 releases one sail.
			if ((float)dysonShell.vertcps[i] > 0.5f)
			{
				for (int j = 0; j < 1; j++)
				{
					Vector3 vertPos = dysonShell.verts[i];
					// Velocity is taken from the local vertex before the position is rotated into
					// the current frame.
					Vector3 vertVel = this.currentRotation * (Vector3.Cross(vertPos, Vector3.up) * this.orbitAngularSpeed * 0.0174532924f);
					vertPos = this.currentRotation * vertPos;
					vertPos += (Vector3)RandomTable.SphericNormal(ref seed, 15.0);
					vertVel += (Vector3)RandomTable.SphericNormal(ref seed, (double)1.2f);
					DysonSail sail = new DysonSail();
					sail.px = vertPos.x;
					sail.py = vertPos.y;
					sail.pz = vertPos.z;
					sail.vx = vertVel.x;
					sail.vy = vertVel.y;
					sail.vz = vertVel.z;
					sail.gs = 1f;
					this.dysonSphere.swarm.AddSolarSail(sail, 1, time);
				}
			}
		}
		// Unlinks the shell from its nodes and recalculates their cp needs before freeing it.
		foreach (DysonNode dysonNode in this.shellPool[shellId].nodes)
		{
			dysonNode.shells.Remove(this.shellPool[shellId]);
			dysonNode.RecalcCpReq();
		}
		this.shellPool[shellId].Free();
		this.shellPool[shellId] = null;
		this.shellRecycle[this.shellRecycleCursor++] = shellId;
	}

	public void GameTick(long gameTick)
	{
		// Advances by one sixtieth of orbitAngularSpeed per call, e.g. speed 3 gives 0.05 degrees.
		// The angle is wrapped into 0 to 360 for either sign of speed.
		this.currentAngle += this.orbitAngularSpeed * 0.0166666675f;
		if (this.currentAngle > 360f)
		{
			this.currentAngle -= 360f;
		}
		if (this.currentAngle < 0f)
		{
			this.currentAngle += 360f;
		}
		// Spins about the orbit's local y axis after the orbit tilt; nextRotation is one step
		// further along.
		this.currentRotation = this.orbitRotation * Quaternion.Euler(0f, -this.currentAngle, 0f);
		this.nextRotation = this.orbitRotation * Quaternion.Euler(0f, -this.currentAngle - this.orbitAngularSpeed * 0.0166666675f, 0f);
		DysonSwarm swarm = this.dysonSphere.swarm;
		// Each node is checked only on ticks where id % 120 equals gameTick % 120. For example,
		// node 125 is checked when gameTick % 120 is 5, so each node is visited once per 120
		// ticks, and only a node whose sp has reached spMax orders construction.
		int tickSlot = (int)(gameTick % 120L);
		for (int i = 1; i < this.nodeCursor; i++)
		{
			DysonNode dysonNode = this.nodePool[i];
			if (dysonNode != null && dysonNode.id == i && dysonNode.id % 120 == tickSlot && dysonNode.sp == dysonNode.spMax)
			{
				dysonNode.OrderConstructCp(gameTick, swarm);
			}
		}
	}

	///<summary>Game instance Star sphere</summary>
	public DysonSphere dysonSphere;

	///<summary>game profile</summary>
	public GameData gameData;

	///<summary>Stars where the star sphere is located data</summary>
	public StarData starData;

	///<summary>serial number</summary>
	public int id;

	///<summary>Orbit radius</summary>
	public float orbitRadius;

	///<summary>orbit rotation</summary>
	public Quaternion orbitRotation;

	///<summary>orbital angular velocity</summary>
	public float orbitAngularSpeed;

	///<summary>current angle</summary>
	public float currentAngle;

	///<summary>Current rotation angle</summary>
	public Quaternion currentRotation;

	///<summary>Next rotation angle</summary>
	public Quaternion nextRotation;

	///<summary>Grid mode</summary>
	public int gridMode = 1;

	///<summary>Node object pool</summary>
	public DysonNode[] nodePool;

	///<summary>Node capacity of object pool</summary>
	public int nodeCapacity;

	///<summary>Node object pool cursor</summary>
	public int nodeCursor = 1;

	///<summary>recycling array</summary>
	public int[] nodeRecycle;

	///<summary>Recycle array for recycling cursors</summary>
	public int nodeRecycleCursor;

	///<summary>Frame object pool</summary>
	public DysonFrame[] framePool;

	///<summary>The capacity of the Frame object pool</summary>
	public int frameCapacity;

	///<summary>Frame object pool cursor</summary>
	public int frameCursor = 1;

	///<summary>recycling array</summary>
	public int[] frameRecycle;

	///<summary>Frame recovery cursor</summary>
	public int frameRecycleCursor;

	///<summary>Shell object pool</summary>
	public DysonShell[] shellPool;

	///<summary>The capacity of the Shell object pool</summary>
	public int shellCapacity;

	///<summary>Shell object pool cursor</summary>
	public int shellCursor = 1;

	///<summary>recycling array</summary>
	public int[] shellRecycle;

	///<summary>Shell recovery cursor</summary>
	public int shellRecycleCursor;
}
