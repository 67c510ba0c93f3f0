/*
 * Holds a planet's colliders in a 12×12×12 grid of 40-unit chunks centred on the planet, together
 * with the near-collider and raycast helpers. Init builds the chunks and helpers and must run
 * before any collider call, and Free releases them. A collider id packs its chunk above bit 20 and
 * its index inside the chunk below it, and a chain of colliders is walked through each collider's
 * link. The remaining methods pass refresh and tick calls to the near-collider logic when it
 * exists.
 */
using System;
using UnityEngine;

public class PlanetPhysics
{
	public PlanetData planet;

	public ColliderContainer[] colChunks;

	public NearColliderLogic nearColliderLogic;

	public RaycastLogic raycastLogic;

	/// <summary>
	/// The grid covers 12 × 40 = 480 units per side, from -240 to 240 on each axis.
	/// </summary>
	public const int kChunkSide = 12;

	public const float kChunkSize = 40f;

	public PlanetPhysics(PlanetData _planet)
	{
		this.planet = _planet;
	}

	public void Init()
	{
		this.colChunks = new ColliderContainer[PlanetPhysics.kChunkSide * PlanetPhysics.kChunkSide * PlanetPhysics.kChunkSide];
		for (int i = 0; i < this.colChunks.Length; i++)
		{
			this.colChunks[i] = new ColliderContainer();
		}
		// The shared collider pool is created once, by the first planet to need it.
		if (ColliderPool.instance == null)
		{
			ColliderPool.Create();
		}
		this.raycastLogic = new RaycastLogic(this.planet);
		this.nearColliderLogic = new NearColliderLogic();
		this.nearColliderLogic.Init(this.planet);
	}

	public void Free()
	{
		if (this.nearColliderLogic != null)
		{
			this.nearColliderLogic.Free();
			this.nearColliderLogic = null;
		}
		if (this.raycastLogic != null)
		{
			this.raycastLogic.Free();
			this.raycastLogic = null;
		}
		if (this.colChunks != null)
		{
			for (int i = 0; i < this.colChunks.Length; i++)
			{
				this.colChunks[i].Free();
			}
			this.colChunks = null;
		}
		this.planet = null;
	}

	public static int HashPhysBlock(Vector3 pos)
	{
		int half = PlanetPhysics.kChunkSide / 2;
		// For example, x = -1 floors to -1, plus 6 gives column 5; x = 240 gives 12 and falls
		// outside.
		int x = Mathf.FloorToInt(pos.x / PlanetPhysics.kChunkSize) + half;
		int y = Mathf.FloorToInt(pos.y / PlanetPhysics.kChunkSize) + half;
		int z = Mathf.FloorToInt(pos.z / PlanetPhysics.kChunkSize) + half;
		if (x < 0 || y < 0 || z < 0 || x >= PlanetPhysics.kChunkSide || y >= PlanetPhysics.kChunkSide || z >= PlanetPhysics.kChunkSide)
		{
			return -1;
		}
		return (x * PlanetPhysics.kChunkSide + y) * PlanetPhysics.kChunkSide + z;
	}

	public int AddColliderData(ColliderData collider)
	{
		int chunk = PlanetPhysics.HashPhysBlock(collider.pos);
		if (chunk < 0)
		{
			// Outside the grid nothing is stored and the incoming link is passed back, so the
			// chain skips this collider.
			return collider.link;
		}
		int index = this.colChunks[chunk].AddColliderData(collider);
		// For example, chunk 3 and index 5 give 3·1048576 + 5 = 3145733; the id is also written
		// into the stored collider.
		int colliderId = (chunk << 20) | index;
		this.colChunks[chunk].colliderPool[index].idType = colliderId;
		return colliderId;
	}

	public ColliderData GetColliderData(int colliderId)
	{
		int chunk = colliderId >> 20;
		int index = colliderId & ((1 << 20) - 1);
		// Ids of 0 or less, or ids beyond the chunks or the chunk's cursor, return a default
		// collider whose link is 0.
		if (colliderId <= 0 || chunk >= this.colChunks.Length || index >= this.colChunks[chunk].cursor)
		{
			return default(ColliderData);
		}
		return this.colChunks[chunk].colliderPool[index];
	}

	public void RemoveColliderData(int colliderId)
	{
		int chunk = colliderId >> 20;
		int index = colliderId & ((1 << 20) - 1);
		if (colliderId > 0 && chunk < this.colChunks.Length)
		{
			this.colChunks[chunk].RemoveColliderData(index);
		}
	}

	public void RemoveLinkedColliderData(int colliderId)
	{
		int guard = 0;
		// Follows the links, removing each collider, and stops at a link of 0 or after 256 steps.
		while (colliderId > 0 && guard++ < 256)
		{
			int link = this.GetColliderData(colliderId).link;
			this.RemoveColliderData(colliderId);
			colliderId = link;
		}
	}

	public void NotifyObjectRemove(EObjectType objType, int objId)
	{
		if (this.nearColliderLogic != null)
		{
			// Any removal makes the near-collider lists refresh.
			this.nearColliderLogic.RefreshCollidersOnArrayChange();
		}
	}

	public void RefreshColliders()
	{
		if (this.nearColliderLogic != null)
		{
			this.nearColliderLogic.RefreshCollidersOnArrayChange();
		}
	}

	public void UpdateCollidersForCursor()
	{
		if (this.nearColliderLogic != null)
		{
			this.nearColliderLogic.UpdateCursorNear();
		}
	}

	public void GameTick()
	{
		if (this.nearColliderLogic != null)
		{
			this.nearColliderLogic.GameTick();
		}
	}

	public void Update()
	{
		if (this.nearColliderLogic != null)
		{
			this.nearColliderLogic.Update();
		}
	}
}
