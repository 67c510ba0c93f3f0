/*
 * Update builds one transform matrix for each live rocket of a DysonSphere, and Draw submits the
 * shared rocket mesh once per matrix. Draw therefore shows whatever the latest Update collected.
 */
using UnityEngine;

public class DysonRocketRenderer
{
	public DysonRocketRenderer(DysonSphere _dysonSphere)
	{
		this.dysonSphere = _dysonSphere;
		this.gameData = this.dysonSphere.gameData;
		this.starData = this.dysonSphere.starData;
		this.mesh = Resources.Load<Mesh>("Dyson Sphere/MeshDatas/dyson-rocket");
		this.material = Resources.Load<Material>("Dyson Sphere/Materials/dyson-rocket");
		this.matrices = new Matrix4x4[64];
		this.count = 0;
	}

	public void Update(ERenderPlace place)
	{
		// The list is rebuilt from scratch on each call. Pool slot 0 is skipped, and a slot counts
		// only when its id equals its index and it has a node.
		this.count = 0;
		DysonRocket[] rocketPool = this.dysonSphere.rocketPool;
		if (rocketPool == null)
		{
			return;
		}
		for (int i = 1; i < this.dysonSphere.rocketCursor; i++)
		{
			if (rocketPool[i].id != i || rocketPool[i].node == null)
			{
				continue;
			}
			Vector3 pos;
			Quaternion rot;
			float scale;
			if (place == ERenderPlace.Universe && this.gameData != null)
			{
				pos = (Vector3)Maths.QInvRotateLF(this.gameData.relativeRot, rocketPool[i].uPos - this.gameData.relativePos);
				rot = Quaternion.Inverse(this.gameData.relativeRot) * rocketPool[i].uRot;
				scale = 1f;
			}
			else if (place == ERenderPlace.Starmap)
			{
				// Star map and star views shrink distances by 0.00025, so a rocket 4000 units from
				// the view target is drawn 1 unit from it.
				pos = (Vector3)((rocketPool[i].uPos - UIStarmap.viewTargetStatic) * 0.00025);
				rot = rocketPool[i].uRot;
				scale = 0.00025f;
			}
			else
			{
				// A Universe call with no gameData also lands here and is placed relative to the
				// star.
				pos = (Vector3)((rocketPool[i].uPos - this.starData.uPosition) * 0.00025);
				rot = rocketPool[i].uRot;
				scale = 0.00025f;
			}
			// The matrix array grows by doubling; for example, the 65th rocket turns 64 slots into
			// 128.
			if (this.count == this.matrices.Length)
			{
				Matrix4x4[] old = this.matrices;
				this.matrices = new Matrix4x4[old.Length * 2];
				old.CopyTo(this.matrices, 0);
			}
			this.matrices[this.count++] = Matrix4x4.TRS(pos, rot, new Vector3(scale, scale, scale));
		}
	}

	public void Draw(ERenderPlace place)
	{
		if (this.mesh == null || this.material == null)
		{
			return;
		}
		int layer = (place == ERenderPlace.Universe) ? 0 : 20;
		for (int i = 0; i < this.count; i++)
		{
			Graphics.DrawMesh(this.mesh, this.matrices[i], this.material, layer);
		}
	}

	public void Destroy()
	{
		this.count = 0;
		this.matrices = null;
		this.mesh = null;
		this.material = null;
	}

	public DysonSphere dysonSphere;

	public GameData gameData;

	public StarData starData;

	public Mesh mesh;

	public Material material;

	public Matrix4x4[] matrices;

	public int count;
}
