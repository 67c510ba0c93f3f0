/*
 * A rocket's saved state holds its target DysonNode as an object reference. On disk that reference
 * is stored as the node's layerId and id, and on load it is turned back into a node through
 * DysonSphere.FindNode.
 */
using System.IO;
using UnityEngine;

public struct DysonRocket
{
	/// <summary>
	/// Stores the node found in dysonSphere under _node's layerId and id, not _node itself; a null
	/// _node clears the reference.
	/// </summary>
	public void GiveRefNode(DysonSphere dysonSphere, DysonNode _node)
	{
		this.node = (_node != null) ? dysonSphere.FindNode(_node.layerId, _node.id) : null;
	}

	public void SetEmpty()
	{
		this.id = 0;
		this.planetId = 0;
		this.node = null;
		this.t = 0f;
		this.uSpeed = 0f;
		this.uPos = VectorLF3.zero;
		this.uVel = Vector3.zero;
		this.uRot = Quaternion.identity;
		this.launch = Vector3.zero;
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.planetId);
		// A rocket without a node is written as layer 0, node 0.
		w.Write((this.node != null) ? this.node.layerId : 0);
		w.Write((this.node != null) ? this.node.id : 0);
		w.Write(this.t);
		w.Write(this.uSpeed);
		w.Write(this.uPos.x);
		w.Write(this.uPos.y);
		w.Write(this.uPos.z);
		w.Write(this.uVel.x);
		w.Write(this.uVel.y);
		w.Write(this.uVel.z);
		w.Write(this.uRot.x);
		w.Write(this.uRot.y);
		w.Write(this.uRot.z);
		w.Write(this.uRot.w);
		w.Write(this.launch.x);
		w.Write(this.launch.y);
		w.Write(this.launch.z);
	}

	public void Import(BinaryReader r, DysonSphere dysonSphere)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.planetId = r.ReadInt32();
		// The node is looked up while reading, so the sphere's layers and nodes must already be
		// loaded before rockets are imported.
		int layerId = r.ReadInt32();
		int nodeId = r.ReadInt32();
		this.node = dysonSphere.FindNode(layerId, nodeId);
		this.t = r.ReadSingle();
		this.uSpeed = r.ReadSingle();
		// uPos components are read as doubles to match the VectorLF3 components that Export
		// writes.
		this.uPos.x = r.ReadDouble();
		this.uPos.y = r.ReadDouble();
		this.uPos.z = r.ReadDouble();
		this.uVel.x = r.ReadSingle();
		this.uVel.y = r.ReadSingle();
		this.uVel.z = r.ReadSingle();
		this.uRot.x = r.ReadSingle();
		this.uRot.y = r.ReadSingle();
		this.uRot.z = r.ReadSingle();
		this.uRot.w = r.ReadSingle();
		this.launch.x = r.ReadSingle();
		this.launch.y = r.ReadSingle();
		this.launch.z = r.ReadSingle();
	}

	public int id;

	public int planetId;

	public DysonNode node;

	public float t;

	public float uSpeed;

	public VectorLF3 uPos;

	public Vector3 uVel;

	public Quaternion uRot;

	public Vector3 launch;
}
