/*
 * A Dyson node that tracks sp for itself and for its end of each attached frame, and cp for its
 * vertices in each attached shell. The Recalc methods cache the remaining need in _spReq and
 * _cpReq. The Order methods count pending orders against that need, and the Construct methods
 * spend an order and add one point, round-robin over frames or shells. Export and Import keep only
 * the node's own fields; the frame list is rebuilt when frames are imported.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DysonNode
{
	public DysonNode()
	{
		this.frames = new List<DysonFrame>(6);
		this.shells = new List<DysonShell>(6);
	}

	public int spReqOrder
	{
		get
		{
			// The need not yet covered by pending orders.
			return this._spReq - this.spOrdered;
		}
	}

	public int cpReqOrder
	{
		get
		{
			return this._cpReq - this.cpOrdered;
		}
	}

	public int totalSp
	{
		get
		{
			int total = this.sp;
			for (int i = 0; i < this.frames.Count; i++)
			{
				DysonFrame frame = this.frames[i];
				// Both tests run, so a frame with this node at both ends adds both shares.
				if (frame.nodeA == this)
				{
					total += frame.spA;
				}
				if (frame.nodeB == this)
				{
					total += frame.spB;
				}
			}
			return total;
		}
	}

	public int totalSpMax
	{
		get
		{
			int total = this.spMax;
			for (int i = 0; i < this.frames.Count; i++)
			{
				DysonFrame frame = this.frames[i];
				// A frame's spMax is split between its ends: nodeA owns the floor half and nodeB
				// the rest, so spMax 7 gives nodeA 3 and nodeB 4.
				if (frame.nodeA == this)
				{
					total += frame.spMax / 2;
				}
				if (frame.nodeB == this)
				{
					total += frame.spMax - frame.spMax / 2;
				}
			}
			return total;
		}
	}

	public int totalCp
	{
		get
		{
			int total = 0;
			for (int i = 0; i < this.shells.Count; i++)
			{
				DysonShell shell = this.shells[i];
				int index;
				// Only shells whose node map holds this id contribute, and each adds this node's
				// entry in nodecps.
				if (shell.nodecps != null && shell.nodeIndexMap.TryGetValue(this.id, out index))
				{
					total += shell.nodecps[index];
				}
			}
			return total;
		}
	}

	public int totalCpMax
	{
		get
		{
			int total = 0;
			for (int i = 0; i < this.shells.Count; i++)
			{
				DysonShell shell = this.shells[i];
				int index;
				if (shell.vertsqOffset != null && shell.nodeIndexMap.TryGetValue(this.id, out index))
				{
					// This node's vertices in the shell span vertsqOffset[index] to
					// vertsqOffset[index+1], and each vertex holds kCpPerVertex.
					total += (shell.vertsqOffset[index + 1] - shell.vertsqOffset[index]) * DysonShell.kCpPerVertex;
				}
			}
			return total;
		}
	}

	public void SetEmpty()
	{
		this.id = 0;
		this.protoId = 0;
		this.layerId = 0;
		this.reserved = false;
		this.pos = Vector3.zero;
		this.sp = 0;
		this.spMax = 0;
		this.rid = 0;
		this.frameTurn = 0;
		this.shellTurn = 0;
		this._spReq = 0;
		this._cpReq = 0;
		this.spOrdered = 0;
		this.cpOrdered = 0;
		this.modelIdx = 0;
		// Existing lists are kept and cleared rather than replaced.
		if (this.frames == null)
		{
			this.frames = new List<DysonFrame>(6);
		}
		if (this.shells == null)
		{
			this.shells = new List<DysonShell>(6);
		}
		this.frames.Clear();
		this.shells.Clear();
	}

	public void Free()
	{
		this.SetEmpty();
		this.frames = null;
		this.shells = null;
	}

	public void Export(BinaryWriter w)
	{
		// A leading 0 that Import reads and discards, and the field order must match Import. The
		// cached needs, modelIdx and both lists are not saved.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.layerId);
		w.Write(this.reserved);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.sp);
		w.Write(this.spMax);
		w.Write(this.rid);
		w.Write(this.frameTurn);
		w.Write(this.shellTurn);
		w.Write(this.spOrdered);
		w.Write(this.cpOrdered);
	}

	public void Import(BinaryReader r)
	{
		this.SetEmpty();
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.layerId = r.ReadInt32();
		this.reserved = r.ReadBoolean();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.sp = r.ReadInt32();
		this.spMax = r.ReadInt32();
		this.rid = r.ReadInt32();
		this.frameTurn = r.ReadInt32();
		this.shellTurn = r.ReadInt32();
		this.spOrdered = r.ReadInt32();
		this.cpOrdered = r.ReadInt32();
	}

	public void RecalcSpReq()
	{
		// Equals totalSpMax minus totalSp, using the same floor and remainder split of each frame.
		int req = this.spMax - this.sp;
		for (int i = 0; i < this.frames.Count; i++)
		{
			DysonFrame frame = this.frames[i];
			if (frame.nodeA == this)
			{
				req += frame.spMax / 2 - frame.spA;
			}
			if (frame.nodeB == this)
			{
				req += frame.spMax - frame.spMax / 2 - frame.spB;
			}
		}
		this._spReq = req;
	}

	public void RecalcCpReq()
	{
		int req = 0;
		for (int i = 0; i < this.shells.Count; i++)
		{
			DysonShell shell = this.shells[i];
			int index;
			if (shell.vertsqOffset != null && shell.nodeIndexMap.TryGetValue(this.id, out index))
			{
				req += (shell.vertsqOffset[index + 1] - shell.vertsqOffset[index]) * DysonShell.kCpPerVertex - shell.nodecps[index];
			}
		}
		this._cpReq = req;
	}

	public void OrderConstructSp()
	{
		this.spOrdered++;
	}

	public object ConstructSp()
	{
		// An order is spent even when nothing is left to build.
		if (this.spOrdered > 0)
		{
			this.spOrdered--;
		}
		// The node's own sp fills first, and its frame shares only after that.
		if (this.sp < this.spMax)
		{
			this.sp++;
			this._spReq--;
			return this;
		}
		int count = this.frames.Count;
		for (int i = 0; i < count; i++)
		{
			// The search starts at frameTurn and then moves it past the frame that was filled.
			// With 3 frames, frameTurn 1 and frame 1 full, frame 2 is filled and frameTurn becomes
			// 0. With no frames the loop does not run, and the method returns null.
			int index = (this.frameTurn + i) % count;
			DysonFrame frame = this.frames[index];
			if (frame.nodeA == this && frame.spA < frame.spMax / 2)
			{
				frame.spA++;
				this._spReq--;
				this.frameTurn = (index + 1) % count;
				return frame;
			}
			if (frame.nodeB == this && frame.spB < frame.spMax - frame.spMax / 2)
			{
				frame.spB++;
				this._spReq--;
				this.frameTurn = (index + 1) % count;
				return frame;
			}
		}
		return null;
	}

	public void OrderConstructCp(long gameTick, DysonSwarm swarm)
	{
		// An order is counted only while uncovered need remains and the swarm's AbsorbSail accepts
		// it.
		if (this.cpReqOrder > 0 && swarm.AbsorbSail(this, gameTick))
		{
			this.cpOrdered++;
		}
	}

	public DysonShell ConstructCp()
	{
		if (this.cpOrdered > 0)
		{
			this.cpOrdered--;
		}
		int count = this.shells.Count;
		for (int i = 0; i < count; i++)
		{
			int index = (this.shellTurn + i) % count;
			DysonShell shell = this.shells[index];
			int nodeIndex;
			// shell.Construct decides whether this node's vertices can take another point;
			// shellTurn rotates as frameTurn does in ConstructSp.
			if (shell.nodeIndexMap.TryGetValue(this.id, out nodeIndex) && shell.Construct(nodeIndex))
			{
				this._cpReq--;
				this.shellTurn = (index + 1) % count;
				return shell;
			}
		}
		return null;
	}

	public long EnergyGenCurrentTick(long eNode, long eFrame, long eShell)
	{
		// Each count is widened to long before the multiply, so the products do not overflow int.
		long gen = (long)this.sp * eNode;
		for (int i = 0; i < this.frames.Count; i++)
		{
			DysonFrame frame = this.frames[i];
			if (frame.nodeA == this)
			{
				gen += (long)frame.spA * eFrame;
			}
			if (frame.nodeB == this)
			{
				gen += (long)frame.spB * eFrame;
			}
		}
		for (int j = 0; j < this.shells.Count; j++)
		{
			DysonShell shell = this.shells[j];
			int index;
			if (shell.nodecps != null && shell.nodeIndexMap.TryGetValue(this.id, out index))
			{
				gen += (long)shell.nodecps[index] * eShell;
			}
		}
		return gen;
	}

	public int FindCycle(List<DysonNode> cycle, List<DysonNode> scope)
	{
		cycle.Clear();
		Dictionary<DysonNode, DysonNode> parents = new Dictionary<DysonNode, DysonNode>();
		Dictionary<DysonNode, int> depths = new Dictionary<DysonNode, int>();
		Dictionary<DysonNode, DysonNode> branches = new Dictionary<DysonNode, DysonNode>();
		Queue<DysonNode> queue = new Queue<DysonNode>();
		parents[this] = null;
		depths[this] = 0;
		queue.Enqueue(this);
		DysonNode endA = null;
		DysonNode endB = null;
		int best = int.MaxValue;
		// A breadth-first search from this node, only through nodes in scope and never back into
		// this node. branches records which neighbour of this node each visited node descends
		// from. An edge joining two different branches closes a cycle through this node of
		// depths[node] + depths[other] + 1 nodes, and the shortest such cycle is kept.
		while (queue.Count > 0)
		{
			DysonNode node = queue.Dequeue();
			for (int i = 0; i < node.frames.Count; i++)
			{
				DysonNode other = (node.frames[i].nodeA == node) ? node.frames[i].nodeB : node.frames[i].nodeA;
				if (other == this || !scope.Contains(other))
				{
					continue;
				}
				if (!parents.ContainsKey(other))
				{
					parents[other] = node;
					depths[other] = depths[node] + 1;
					branches[other] = (node == this) ? other : branches[node];
					queue.Enqueue(other);
				}
				else if (node != this && branches[other] != branches[node] && depths[node] + depths[other] + 1 < best)
				{
					best = depths[node] + depths[other] + 1;
					endA = node;
					endB = other;
				}
			}
		}
		if (endA == null)
		{
			return 0;
		}
		// The list runs from this node down to endA, then from endB back up to the node next to
		// this one. For a square this-A-B-C with A reached first, B is found from A and the edge
		// C-B closes the cycle, giving this, C, B, A. Returns 1 when a cycle is found, otherwise 0
		// with the list empty.
		for (DysonNode node2 = endA; node2 != null; node2 = parents[node2])
		{
			cycle.Insert(0, node2);
		}
		for (DysonNode node3 = endB; node3 != this; node3 = parents[node3])
		{
			cycle.Add(node3);
		}
		return 1;
	}

	public static DysonFrame FrameBetween(DysonNode nodeA, DysonNode nodeB)
	{
		if (nodeA == null || nodeB == null || nodeA.frames == null)
		{
			return null;
		}
		// Scans only nodeA's list and matches the frame in either orientation.
		for (int i = 0; i < nodeA.frames.Count; i++)
		{
			DysonFrame frame = nodeA.frames[i];
			if ((frame.nodeA == nodeA && frame.nodeB == nodeB) || (frame.nodeA == nodeB && frame.nodeB == nodeA))
			{
				return frame;
			}
		}
		return null;
	}

	public int id;

	public int protoId;

	public int layerId;

	public bool reserved;

	public Vector3 pos;

	public int sp;

	public int spMax;

	public int rid;

	public int frameTurn;

	public int shellTurn;

	public int _spReq;

	public int _cpReq;

	public int spOrdered;

	public int cpOrdered;

	public int modelIdx;

	public List<DysonFrame> frames;

	public List<DysonShell> shells;
}
