/*
 * A frame joining two Dyson nodes, treated as an arc from nodeA to nodeB. Interpolate follows the
 * arc by Slerp, or by Maths.Elerp when euler is set, and segCount and GetSegments cut it into
 * pieces of at most about 400 units. Import relinks the frame to its nodes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DysonFrame
{
	public int segCount
	{
		get
		{
			if (this.nodeA == null || this.nodeB == null)
			{
				return 0;
			}
			// The arc length is estimated as the sum of 16 chords. Each 400 units, rounded up,
			// makes one segment, with a minimum of 1: a 1000-unit arc gives 3 segments and 4
			// points.
			float length = 0f;
			Vector3 prev = this.nodeA.pos;
			for (int i = 1; i <= 16; i++)
			{
				Vector3 next = this.Interpolate((float)i / 16f);
				length += Vector3.Distance(prev, next);
				prev = next;
			}
			int count = Mathf.CeilToInt(length / 400f);
			return (count < 1) ? 1 : count;
		}
	}

	public Vector3 Interpolate(float t)
	{
		// t is clamped to the end nodes, so values outside 0..1 return an end position.
		if (t <= 0f)
		{
			return this.nodeA.pos;
		}
		if (t >= 1f)
		{
			return this.nodeB.pos;
		}
		return this.euler ? Maths.Elerp(this.nodeA.pos, this.nodeB.pos, t) : Vector3.Slerp(this.nodeA.pos, this.nodeB.pos, t);
	}

	public List<Vector3> GetSegments()
	{
		int count = this.segCount;
		List<Vector3> list = new List<Vector3>(count + 1);
		for (int i = 0; i <= count; i++)
		{
			list.Add(this.Interpolate((float)i / (float)count));
		}
		return list;
	}

	public void SetEmpty()
	{
		this.id = 0;
		this.protoId = 0;
		this.layerId = 0;
		this.reserved = false;
		this.nodeA = null;
		this.nodeB = null;
		this.euler = false;
		this.spA = 0;
		this.spB = 0;
		this.spMax = 0;
		this.modelIdx = 0;
		this.modelCount = 0;
	}

	public void Free()
	{
		this.SetEmpty();
	}

	public void Export(BinaryWriter w)
	{
		// A leading 0 that Import reads and discards. The field order must match Import, and
		// modelIdx and modelCount are not saved.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.layerId);
		w.Write(this.reserved);
		w.Write(this.nodeA.id);
		w.Write(this.nodeB.id);
		w.Write(this.euler);
		w.Write(this.spA);
		w.Write(this.spB);
		w.Write(this.spMax);
	}

	public void Import(BinaryReader r, DysonSphere dysonSphere)
	{
		this.SetEmpty();
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.layerId = r.ReadInt32();
		this.reserved = r.ReadBoolean();
		int nodeAId = r.ReadInt32();
		int nodeBId = r.ReadInt32();
		this.euler = r.ReadBoolean();
		this.spA = r.ReadInt32();
		this.spB = r.ReadInt32();
		this.spMax = r.ReadInt32();
		// The nodes must already be imported for FindNode to find them; a missing node stays null
		// and is not linked. The frame adds itself to each node's list only once.
		this.nodeA = dysonSphere.FindNode(this.layerId, nodeAId);
		this.nodeB = dysonSphere.FindNode(this.layerId, nodeBId);
		if (this.nodeA != null && !this.nodeA.frames.Contains(this))
		{
			this.nodeA.frames.Add(this);
		}
		if (this.nodeB != null && !this.nodeB.frames.Contains(this))
		{
			this.nodeB.frames.Add(this);
		}
	}

	public int id;

	public int protoId;

	public int layerId;

	public bool reserved;

	public DysonNode nodeA;

	public DysonNode nodeB;

	public bool euler;

	public int spA;

	public int spB;

	public int spMax;

	public int modelIdx;

	public int modelCount;
}
