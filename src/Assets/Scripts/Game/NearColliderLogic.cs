/*
 * Creates real colliders only for collider records near the player or the build cursor, and
 * answers area queries straight from the planet's chunked collider records. Live colliders sit in
 * a dictionary keyed by chunk index shifted left 20 bits OR'd with slot index. Each keeps a live
 * flag for a mark-and-sweep: GameTick clears every flag, the near-scans and
 * ActiveEntityBuildCollidersInArea set it again or create the collider through ColliderPool, and
 * Update returns whatever is still unmarked to the pool. Every scan first lists up to nine physics
 * blocks in a shared scratch array: the block holding a centre point and those under eight points
 * around it on a 3x3 grid. It then walks the records of those blocks. The NonAlloc queries fill a
 * caller array with distinct object ids and never create colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NearColliderLogic {
	public PlanetData planet { get; private set; }
	/// <summary>
	/// Shared with planet.physics and indexed by the block hashes from PlanetPhysics.HashPhysBlock.
	/// Each chunk's used records run from slot 1 up to its cursor, and slot 0 is never read.
	/// </summary>
	ColliderContainer[] colChunks;
	/// <summary>
	/// Scratch list of distinct block hashes for the current scan. Each scan resets the count and
	/// marks at most nine, far below the 600 slots.
	/// </summary>
	int[] activeColHashes;
	int activeColHashCount;
	/// <summary>
	/// Reused by every sweep to collect keys, so a sweep does not allocate a new list.
	/// </summary>
	List<int> _delList = new List<int>(100);
	/// <summary>
	/// Keyed by chunkIdx &lt;&lt; 20 | slot, the same value stored as ColliderObject.id.
	/// </summary>
	Dictionary<int, ColliderObject> colliderObjs;

	/// <summary>
	/// Must run before any other call, because until then the arrays and the dictionary are null.
	/// </summary>
	public void Init(PlanetData _planet)
	{
		this.planet = _planet;
		this.colChunks = this.planet.physics.colChunks;
		this.activeColHashes = new int[600];
		this.activeColHashCount = 0;
		this.colliderObjs = new Dictionary<int, ColliderObject>();
	}
	/// <summary>
	/// Clears the tracked objects without handing their colliders back to ColliderPool.
	/// </summary>
	public void Free() {
		this.activeColHashes = null;
		this.activeColHashCount = 0;
		this.colliderObjs.Clear();
		this.colliderObjs = null;
	}
	/// <summary>
	/// Every flag is cleared right before the sweep, so this returns every collider to the pool. It
	/// then rebuilds the ones near the player and, while a build command is active, near the
	/// cursor. The player scan runs here even when this planet is not the local one.
	/// </summary>
	public void RefreshCollidersOnArrayChange() {
		RefreshCollidersLive();
		DeleteDeadColliders();
		UpdatePlayerPosNear();
		UpdateCursorNear();
	}
	void RefreshCollidersLive() {
		foreach (KeyValuePair<int, ColliderObject> keyValuePair in this.colliderObjs)
		{
			keyValuePair.Value.live = false;
		}
	}
	void DeleteDeadColliders() {
		this._delList.Clear();
		foreach (KeyValuePair<int, ColliderObject> keyValuePair in this.colliderObjs) {
			if (!keyValuePair.Value.live) {
				this._delList.Add(keyValuePair.Key);
			}
		}
		// Keys are gathered first because removing from a dictionary while enumerating it throws.
		foreach (int k in this._delList) {
			ColliderPool.PutCollider(this.colliderObjs[k].collider);
			// The reference is cleared because the collider now belongs to the pool and may be
			// handed out again.
			this.colliderObjs[k].collider = null;
			this.colliderObjs.Remove(k);
		}
		this._delList.Clear();
	}
	/// <summary>
	/// Linear search over the tracked objects. 0 means not found; no tracked id can be 0 because
	/// slot indices start at 1.
	/// </summary>
	public int FindColliderId(Collider cc) {
		foreach (KeyValuePair<int, ColliderObject> keyValuePair in this.colliderObjs) {
			if (keyValuePair.Value.collider == cc) {
				return keyValuePair.Value.id;
			}
		}
		return 0;
	}
	/// <summary>
	/// Skips positions that HashPhysBlock reports as -1 and hashes already listed, so the block
	/// list holds no duplicates. The linear check stays cheap at nine entries at most.
	/// </summary>
	void MarkActivePos(Vector3 pos) {
		int hash = PlanetPhysics.HashPhysBlock(pos);
		if (hash == -1) {
			return;
		}
		for (int i = 0; i < this.activeColHashCount; i++) {
			if (this.activeColHashes[i] == hash) {
				return;
			}
		}
		this.activeColHashes[this.activeColHashCount++] = hash;
	}
	/// <summary>
	/// GameTick and Update bracket the mark phase: a collider not re-marked after a tick is
	/// returned to the pool at the next Update.
	/// </summary>
	public void GameTick() {
		RefreshCollidersLive();
	}
	/// <summary>
	/// The player scan runs first, and only while this planet is the local one, so its colliders
	/// survive the sweep that follows.
	/// </summary>
	public void Update() {
		if (GameMain.localPlanet == this.planet) {
			UpdatePlayerPosNear();
		}
		DeleteDeadColliders();
	}
	void UpdatePlayerPosNear() {
		Transform transform = GameMain.mainPlayer.transform;
		float nearDist = 7f;
		Vector3 position = transform.position;
		// The offsets lie nearDist + 5 = 12 units along the player's forward and right axes. They
		// form a 3x3 grid so that neighbouring blocks holding records within reach are scanned
		// too.
		Vector3 vfwd = transform.forward * (nearDist + 5f);
		Vector3 vright = transform.right * (nearDist + 5f);
		this.activeColHashCount = 0;
		MarkActivePos(position);
		MarkActivePos(position + vright);
		MarkActivePos(position - vright);
		MarkActivePos(position + vfwd);
		MarkActivePos(position - vfwd);
		MarkActivePos(position + vright + vfwd);
		MarkActivePos(position - vright + vfwd);
		MarkActivePos(position + vright - vfwd);
		MarkActivePos(position - vright - vfwd);
		if (this.activeColHashCount > 0) {
			for (int i = 0; i < this.activeColHashCount; i++) {
				int chunkIdx = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[chunkIdx].colliderPool;
				// j starts at 1 and stops before the chunk's cursor.
				for (int j = 1; j < this.colChunks[chunkIdx].cursor; j++) {
					if (colliderPool[j].idType != 0) {
						// Build records are left to the cursor and area scans.
						if (colliderPool[j].usage != EColliderUsage.Build) {
							// A record is near when its squared distance is within nearDist
							// squared plus its squared ext: with ext length 3 the limit is 49 + 9
							// = 58, about 7.6 units.
							if ((colliderPool[j].pos - position).sqrMagnitude <= nearDist * nearDist + colliderPool[j].ext.sqrMagnitude) {
								// Example: chunk 3, slot 5 gives 3 << 20 | 5 = 3145733.
								int _id = chunkIdx << 20 | j;
								if (colliderObjs.ContainsKey(_id)) {
									colliderObjs[_id].live = true;
								} else {
									colliderObjs[_id] = new ColliderObject(_id, colliderPool[j]);
								}
							}
						}
					}
				}
			}
		}
	}
	public void UpdateCursorNear() {
		CommandState cmd = GameMain.mainPlayer.controller.cmd;
		// Only runs while a build command is active with a positive state.
		if (cmd.type != ECommand.Build || cmd.state <= 0) return;
		float nearDist = 10f;
		Vector3 v1 = cmd.target;
		// b1 is perpendicular both to the target's position vector and to the line from player to
		// target. b2 is perpendicular to b1 and to the target. Both are scaled to 15. If the
		// target is parallel to that line, the cross product is zero, normalizes to zero, and all
		// nine points collapse onto one block.
		Vector3 b1 = Vector3.Cross(cmd.target, cmd.target - GameMain.mainPlayer.position).normalized * (nearDist + 5f);
		Vector3 b2 = Vector3.Cross(b1, cmd.target).normalized * (nearDist + 5f);
		activeColHashCount = 0;
		MarkActivePos(v1);
		MarkActivePos(v1 + b1);
		MarkActivePos(v1 - b1);
		MarkActivePos(v1 + b2);
		MarkActivePos(v1 - b2);
		MarkActivePos(v1 + b1 + b2);
		MarkActivePos(v1 - b1 + b2);
		MarkActivePos(v1 + b1 - b2);
		MarkActivePos(v1 - b1 - b2);
		if (activeColHashCount > 0) {
			for (int i = 0; i < activeColHashCount; i++) {
				int chunkIdx = activeColHashes[i];
				ColliderData[] colliderPool = colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < colChunks[chunkIdx].cursor; j++) {
					if (colliderPool[j].idType == 0) continue;
					// The reach is twice nearDist: the limit is 4 × 100 = 400 plus squared ext, so
					// with zero ext records within 20 units pass.
					if ((colliderPool[j].pos - v1).sqrMagnitude > nearDist * nearDist * 4 + colliderPool[j].ext.sqrMagnitude) continue;
					// Unlike the player scan, Build records are included here, while Physics
					// records with objType None are skipped.
					if (colliderPool[j].usage == EColliderUsage.Physics && colliderPool[j].objType == EObjectType.None) continue;
					int id = (chunkIdx << 20 | j);
					if (colliderObjs.ContainsKey(id)) {
						colliderObjs[id].live = true;
					} else {
						colliderObjs[id] = new ColliderObject(id, colliderPool[j]);
					}
				}
			}
		}
	}
	/// <summary>
	/// Keeps Build records of objType None within areaRadius of center alive, or creates their
	/// colliders. It has to run between GameTick and Update for those colliders to survive that
	/// sweep.
	/// </summary>
	public void ActiveEntityBuildCollidersInArea(Vector3 center, float areaRadius) {
		Vector3 vup = center.normalized;
		Vector3 vright = Vector3.Cross(vup, Vector3.up).normalized;
		Vector3 vfwd;
		// vright is already normalized, so its squared length drops below 0.25 only when the cross
		// product was too small to normalize and came back as zero. That means center lies on or
		// next to the world Y axis, and fixed world axes are used instead.
		if (vright.sqrMagnitude < 0.25f) {
			vright = Vector3.right;
			vfwd = Vector3.forward;
		} else {
			vfwd = Vector3.Cross(vright, vup).normalized;
		}
		// The grid spacing is areaRadius + 5, so with areaRadius 10 the outer points lie 15 units
		// along each axis.
		vright *= (areaRadius + 5f);
		vfwd *= (areaRadius + 5f);
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vright);
		this.MarkActivePos(center - vright);
		this.MarkActivePos(center + vfwd);
		this.MarkActivePos(center - vfwd);
		this.MarkActivePos(center + vright + vfwd);
		this.MarkActivePos(center - vright + vfwd);
		this.MarkActivePos(center + vright - vfwd);
		this.MarkActivePos(center - vright - vfwd);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int chunkIdx = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < this.colChunks[chunkIdx].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && 
						colliderPool[j].usage == EColliderUsage.Build && 
						colliderPool[j].objType == EObjectType.None && 
						(colliderPool[j].pos - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude)
					{
						int colId = chunkIdx << 20 | j;
						if (this.colliderObjs.ContainsKey(colId))
						{
							this.colliderObjs[colId].live = true;
						}
						else
						{
							this.colliderObjs[colId] = new ColliderObject(colId, colliderPool[j]);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns the number of distinct objIds of Build records with objType None within reach. The
	/// whole array is zeroed first, and more distinct ids than its length throws
	/// IndexOutOfRangeException. Several records can carry the same objId, hence the duplicate
	/// check.
	/// </summary>
	public int GetEntitiesInAreaNonAlloc(Vector3 center, float areaRadius, int[] entityIds)
	{
		// 参数不合法，直接返回
		if (entityIds == null) return 0;
		int ecount = 0;
		Array.Clear(entityIds, 0, entityIds.Length);

		Vector3 vhigh = center.normalized;
		Vector3 vright = Vector3.Cross(vhigh, Vector3.up).normalized;
		Vector3 vfwd;

		// 两个向量是否是平行的？
		if (vright.sqrMagnitude < 0.25f)
		{
			vright = Vector3.right;
			vfwd = Vector3.forward;
		}
		else
		{
			vfwd = Vector3.Cross(vright, vhigh).normalized;
		}
		vright *= areaRadius + 5f;
		vfwd *= areaRadius + 5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vright);
		this.MarkActivePos(center - vright);
		this.MarkActivePos(center + vfwd);
		this.MarkActivePos(center - vfwd);
		this.MarkActivePos(center + vright + vfwd);
		this.MarkActivePos(center - vright + vfwd);
		this.MarkActivePos(center + vright - vfwd);
		this.MarkActivePos(center - vright - vfwd);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int chunkIdx = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < this.colChunks[chunkIdx].cursor; j++)
				{
					if (
					colliderPool[j].idType != 0
					&& colliderPool[j].usage == EColliderUsage.Build
					&& colliderPool[j].objType == EObjectType.None
					&& (colliderPool[j].pos - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude)
					{
						// The record's objId is returned, not the chunk-and-slot key used for
						// colliders.
						int objId = colliderPool[j].objId;
						bool exists = false;
						for (int k = 0; k < ecount; k++)
						{
							if (entityIds[k] == objId)
							{
								exists = true;
								break;
							}
						}
						if (!exists)
						{
							entityIds[ecount++] = objId;
						}
					}
				}
			}
		}
		return ecount;
	}
	/// <summary>
	/// Works like GetEntitiesInAreaNonAlloc except that 2.2 is taken off the squared limit, pulling
	/// the edge inward. For example, areaRadius 3 with squared ext 1 gives 9 + 1 - 2.2 = 7.8, about
	/// 2.79 units instead of 3.16.
	/// </summary>
	public int GetEntitiesInAreaWhenReformNonAlloc(Vector3 center, float areaRadius, int[] entityIds) {
		if (entityIds == null) {
			return 0;
		}
		int entityCount = 0;
		Array.Clear(entityIds, 0, entityIds.Length);
		Vector3 vup = center.normalized;
		Vector3 vright = Vector3.Cross(vup, Vector3.up).normalized;
		Vector3 vfwd;
		if (vright.sqrMagnitude < 0.25f) {
			vright = Vector3.right;
			vfwd = Vector3.forward;
		} else {
			vfwd = Vector3.Cross(vright, vup).normalized;
		}
		vright *= (areaRadius + 5f);
		vfwd *= (areaRadius + 5f);
		activeColHashCount = 0;
		MarkActivePos(center);
		MarkActivePos(center + vright);
		MarkActivePos(center - vright);
		MarkActivePos(center + vfwd);
		MarkActivePos(center - vfwd);
		MarkActivePos(center + vright + vfwd);
		MarkActivePos(center - vright + vfwd);
		MarkActivePos(center + vright - vfwd);
		MarkActivePos(center - vright - vfwd);
		if (activeColHashCount > 0) {
			for (int i = 0; i < activeColHashCount; i++) {
				int chunkIdx = activeColHashes[i];
				ColliderData[] colliderPool = colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < colChunks[chunkIdx].cursor; j++) {
					if (colliderPool[j].idType != 0
						&& colliderPool[j].usage == EColliderUsage.Build
						&& colliderPool[j].objType == EObjectType.None
						&& (colliderPool[j].pos - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude - 2.2f) {
						int entId = colliderPool[j].objId;
						bool exists = false;
						for (int k = 0; k < entityCount; k++) {
							if (entityIds[k] == entId) {
								exists = true;
								break;
							}
						}
						if (!exists) {
							entityIds[entityCount++] = entId;
						}
					}
				}
			}
		}
		return entityCount;
	}
	/// <summary>
	/// Collects distinct objIds of Vegetable records whose usage is not Build. The grid spacing is
	/// areaRadius + 3 instead of + 5.
	/// </summary>
	public int GetVegetablesInAreaNonAlloc(Vector3 center, float areaRadius, int[] vegeIds) {
		if (vegeIds == null)
		{
			return 0;
		}
		int vegeCount = 0;
		Array.Clear(vegeIds, 0, vegeIds.Length);
		Vector3 vup = center.normalized;
		Vector3 vright = Vector3.Cross(vup, Vector3.up).normalized;
		Vector3 vfwd;
		if (vright.sqrMagnitude < 0.25f) {
			vright = Vector3.right;
			vfwd = Vector3.forward;
		} else {
			vfwd = Vector3.Cross(vright, vup).normalized;
		}
		vright *= (areaRadius + 3f);
		vfwd *= (areaRadius + 3f);
		activeColHashCount = 0;
		MarkActivePos(center);
		MarkActivePos(center + vright);
		MarkActivePos(center - vright);
		MarkActivePos(center + vfwd);
		MarkActivePos(center - vfwd);
		MarkActivePos(center + vright + vfwd);
		MarkActivePos(center - vright + vfwd);
		MarkActivePos(center + vright - vfwd);
		MarkActivePos(center - vright - vfwd);
		if (activeColHashCount > 0) {
			for (int i = 0; i < activeColHashCount; i++) {
				int chunkIdx = activeColHashes[i];
				ColliderData[] colliderPool = colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < colChunks[chunkIdx].cursor; j++) {
					if (colliderPool[j].idType != 0
						&& colliderPool[j].usage != EColliderUsage.Build
						&& colliderPool[j].objType == EObjectType.Vegetable
						&& (colliderPool[j].pos - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude) {
						int vid = colliderPool[j].objId;
						bool exists = false;
						for (int k = 0; k < vegeCount; k++) {
							if (vegeIds[k] == vid) {
								exists = true;
								break;
							}
						}
						if (!exists) {
							vegeIds[vegeCount++] = vid;
						}
					}
				}
			}
		}
		return vegeCount;
	}
	/// <summary>
	/// Same scan as the vegetable query, for Vein records whose usage is not Build.
	/// </summary>
	public int GetVeinsInAreaNonAlloc(Vector3 center, float areaRadius, int[] veinIds) {
		if (veinIds == null)
		{
			return 0;
		}
		int veinCount = 0;
		Array.Clear(veinIds, 0, veinIds.Length);
		Vector3 vup = center.normalized;
		Vector3 vright = Vector3.Cross(vup, Vector3.up).normalized;
		Vector3 vfwd;
		if (vright.sqrMagnitude < 0.25f) {
			vright = Vector3.right;
			vfwd = Vector3.forward;
		} else {
			vfwd = Vector3.Cross(vright, vup).normalized;
		}
		vright *= (areaRadius + 3f);
		vfwd *= (areaRadius + 3f);
		activeColHashCount = 0;
		MarkActivePos(center);
		MarkActivePos(center + vright);
		MarkActivePos(center - vright);
		MarkActivePos(center + vfwd);
		MarkActivePos(center - vfwd);
		MarkActivePos(center + vright + vfwd);
		MarkActivePos(center - vright + vfwd);
		MarkActivePos(center + vright - vfwd);
		MarkActivePos(center - vright - vfwd);
		if (activeColHashCount > 0) {
			for (int i = 0; i < activeColHashCount; i++) {
				int chunkIdx = activeColHashes[i];
				ColliderData[] colliderPool = colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < colChunks[chunkIdx].cursor; j++) {
					if (colliderPool[j].idType != 0 
						&& colliderPool[j].usage != EColliderUsage.Build
						&& colliderPool[j].objType == EObjectType.Vein 
						&& (colliderPool[j].pos - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude) {
						int vid = colliderPool[j].objId;
						bool exists = false;
						for (int k = 0; k < veinCount; k++) {
							if (veinIds[k] == vid) {
								exists = true;
								break;
							}
						}
						if (!exists) {
							veinIds[veinCount++] = vid;
						}
					}
				}
			}
		}
		return veinCount;
	}
	/// <summary>
	/// Differs from GetVeinsInAreaNonAlloc only in how each record's distance to center is
	/// measured.
	/// </summary>
	public int GetVeinsInOceanInAreaNonAlloc(Vector3 center, float areaRadius, int[] veinIds) {
		if (veinIds == null)
		{
			return 0;
		}
		int veinCount = 0;
		Array.Clear(veinIds, 0, veinIds.Length);
		Vector3 vup = center.normalized;
		Vector3 vright = Vector3.Cross(vup, Vector3.up).normalized;
		Vector3 vfwd;
		if (vright.sqrMagnitude < 0.25f) {
			vright = Vector3.right;
			vfwd = Vector3.forward;
		} else {
			vfwd = Vector3.Cross(vright, vup).normalized;
		}
		vright *= (areaRadius + 3f);
		vfwd *= (areaRadius + 3f);
		activeColHashCount = 0;
		MarkActivePos(center);
		MarkActivePos(center + vright);
		MarkActivePos(center - vright);
		MarkActivePos(center + vfwd);
		MarkActivePos(center - vfwd);
		MarkActivePos(center + vright + vfwd);
		MarkActivePos(center - vright + vfwd);
		MarkActivePos(center + vright - vfwd);
		MarkActivePos(center - vright - vfwd);
		if (activeColHashCount > 0) {
			for (int i = 0; i < activeColHashCount; i++) {
				int chunkIdx = activeColHashes[i];
				ColliderData[] colliderPool = colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < colChunks[chunkIdx].cursor; j++) {
					if (colliderPool[j].idType != 0 
						&& colliderPool[j].usage != EColliderUsage.Build
						&& colliderPool[j].objType == EObjectType.Vein
						&& (colliderPool[j].pos.normalized * planet.realRadius - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude) {
						int vid = colliderPool[j].objId;
						bool exists = false;
						for (int k = 0; k < veinCount; k++) {
							if (veinIds[k] == vid) {
								exists = true;
								break;
							}
						}
						if (!exists) {
							veinIds[veinCount++] = vid;
						}
					}
				}
			}
		}
		return veinCount;
	}
	/// <summary>
	/// Collects distinct objIds of Build records whose objType is Prebuild, with the same output
	/// rules as the entity query.
	/// </summary>
	public int GetPrebuildsInAreaNonAlloc(Vector3 center, float areaRadius, int[] prebuildIds) {
		if (prebuildIds == null) {
			return 0;
		}
		int prebuildCount = 0;
		Array.Clear(prebuildIds, 0, prebuildIds.Length);
		Vector3 vup = center.normalized;
		Vector3 vright = Vector3.Cross(vup, Vector3.up).normalized;
		Vector3 vfwd;
		if (vright.sqrMagnitude < 0.25f) {
			vright = Vector3.right;
			vfwd = Vector3.forward;
		} else {
			vfwd = Vector3.Cross(vright, vup).normalized;
		}
		vright *= (areaRadius + 5f);
		vfwd *= (areaRadius + 5f);
		activeColHashCount = 0;
		MarkActivePos(center);
		MarkActivePos(center + vright);
		MarkActivePos(center - vright);
		MarkActivePos(center + vfwd);
		MarkActivePos(center - vfwd);
		MarkActivePos(center + vright + vfwd);
		MarkActivePos(center - vright + vfwd);
		MarkActivePos(center + vright - vfwd);
		MarkActivePos(center - vright - vfwd);
		if (activeColHashCount > 0) {
			for (int i = 0; i < activeColHashCount; i++) {
				int chunkIdx = activeColHashes[i];
				ColliderData[] colliderPool = colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < colChunks[chunkIdx].cursor; j++) {
					if (colliderPool[j].idType != 0
						&& colliderPool[j].usage == EColliderUsage.Build
						&& colliderPool[j].objType == EObjectType.Prebuild
						&& (colliderPool[j].pos - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude) {
						int pid = colliderPool[j].objId;
						bool exists = false;
						for (int k = 0; k < prebuildCount; k++) {
							if (prebuildIds[k] == pid) {
								exists = true;
								break;
							}
						}
						if (!exists) {
							prebuildIds[prebuildCount++] = pid;
						}
					}
				}
			}
		}
		return prebuildCount;
	}
	/// <summary>
	/// Returns Build records of objType None as positive objIds and Prebuild records as negated
	/// objIds, all in one array.
	/// </summary>
	public int GetBuildingsInAreaNonAlloc(Vector3 center, float areaRadius, int[] buildingIds)
	{
		if (buildingIds == null)
		{
			return 0;
		}
		int bcount = 0;
		Array.Clear(buildingIds, 0, buildingIds.Length);
		Vector3 vup = center.normalized;
		Vector3 vright = Vector3.Cross(vup, Vector3.up).normalized;
		Vector3 vfwd;
		if (vright.sqrMagnitude < 0.25f)
		{
			vright = Vector3.right;
			vfwd = Vector3.forward;
		}
		else
		{
			vfwd = Vector3.Cross(vright, vup).normalized;
		}
		vright *= (areaRadius + 5f);
		vfwd *= (areaRadius + 5f);
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vright);
		this.MarkActivePos(center - vright);
		this.MarkActivePos(center + vfwd);
		this.MarkActivePos(center - vfwd);
		this.MarkActivePos(center + vright + vfwd);
		this.MarkActivePos(center - vright + vfwd);
		this.MarkActivePos(center + vright - vfwd);
		this.MarkActivePos(center - vright - vfwd);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int chunkIdx = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[chunkIdx].colliderPool;
				for (int j = 1; j < this.colChunks[chunkIdx].cursor; j++)
				{
					if (colliderPool[j].idType != 0 
						&& colliderPool[j].usage == EColliderUsage.Build
						&& (colliderPool[j].objType == EObjectType.None || colliderPool[j].objType == EObjectType.Prebuild) 
						&& (colliderPool[j].pos - center).sqrMagnitude <= areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude)
					{
						int bid = colliderPool[j].objId;
						if (colliderPool[j].objType == EObjectType.Prebuild) {
							bid = -bid; //for UserInterface check easily in 2 different pools
						}
						// The duplicate check compares signed values, so entity 5 and prebuild 5
						// both appear, as 5 and -5.
						bool exists = false;
						for (int k = 0; k < bcount; k++)
						{
							if (buildingIds[k] == bid)
							{
								exists = true;
								break;
							}
						}
						if (!exists)
						{
							buildingIds[bcount++] = bid;
						}
					}
				}
			}
		}
		return bcount;
	}
}
