/*
 * Finds what the mouse points at on the local planet. GameTick clears every cast field, finds the
 * terrain distance with CastGround, then tests each collider in the planet's chunk grid with Cast,
 * keeping only hits nearer than the ground. Hits collect in castAll, sorted nearest first, and the
 * nearest object is copied out of the factory pool for its type. Without a camera, factory, local
 * planet or on-screen mouse, every field stays at its default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaycastLogic
{
	public PlanetData planet;

	public EntityData castEntity;

	public PrebuildData castPrebuild;

	public VeinData castVein;

	public VegeData castVege;

	public ColliderData castCollider;

	public RCHCPU castHit;

	public Vector3 castObjectPos;

	public Vector3 castObjectSize;

	/// <summary>
	/// Holds 64 slots, so hits past the 64th are dropped. Only the first castAllCount entries are
	/// valid this tick.
	/// </summary>
	public RaycastData[] castAll;

	public int castAllCount;

	public RaycastLogic(PlanetData _planet)
	{
		this.planet = _planet;
		this.castAll = new RaycastData[64];
	}

	// the mouse ray through the main camera, cast against the planet's colliders and its ground; nearest first in castAll
	public void GameTick()
	{
		// Clearing comes first so any early return below leaves empty results.
		this.castEntity = default(EntityData);
		this.castPrebuild = default(PrebuildData);
		this.castVein = default(VeinData);
		this.castVege = default(VegeData);
		this.castCollider = default(ColliderData);
		this.castHit = default(RCHCPU);
		this.castObjectPos = Vector3.zero;
		this.castObjectSize = Vector3.zero;
		this.castAllCount = 0;
		PlanetFactory factory = this.planet.factory;
		if (GameCamera.main == null || factory == null || this.planet != GameMain.localPlanet || !VFInput.inScreen)
		{
			return;
		}
		Ray ray = GameCamera.main.ScreenPointToRay(Input.mousePosition);
		float ground = this.CastGround(ray, 800f);
		// On a ground hit, the normal is the direction from the planet's centre to the point. If
		// the ground is not hit, ground stays 800, so colliders up to that distance still count.
		if (ground < 800f)
		{
			this.castHit.dist = ground;
			this.castHit.point = ray.GetPoint(ground);
			this.castHit.normal = this.castHit.point.normalized;
		}
		ColliderContainer[] colChunks = this.planet.physics.colChunks;
		for (int i = 0; i < colChunks.Length; i++)
		{
			if (colChunks[i].cursor <= 1)
			{
				continue;
			}
			// i encodes a 12×12×12 grid: x is i/144, y is (i/12)%12 and z is i%12. Subtracting 5.5
			// centres the grid, so i = 0 is the corner cell at −5.5 chunks on each axis. A cursor
			// of 1 or less means the pool holds nothing past its unused slot 0.
			Vector3 chunk = new Vector3((float)(i / 144) - 5.5f, (float)(i / 12 % 12) - 5.5f, (float)(i % 12) - 5.5f) * PlanetPhysics.kChunkSize - ray.origin;
			// This is the chunk vector minus its projection on the ray, with the projection
			// clamped at zero so chunks behind the origin are measured from the origin. 3600 is 60
			// squared.
			if ((chunk - ray.direction * Mathf.Max(0f, Vector3.Dot(chunk, ray.direction))).sqrMagnitude > 3600f)
			{
				continue; // the ray passes farther from the chunk's centre than its half diagonal and a collider's reach
			}
			ColliderData[] colliderPool = colChunks[i].colliderPool;
			// Slot 0 is skipped, and idType 0 marks a free slot.
			for (int j = 1; j < colChunks[i].cursor; j++)
			{
				float dist;
				Vector3 normal;
				if (colliderPool[j].idType != 0 && this.castAllCount < this.castAll.Length && RaycastLogic.Cast(ray, ref colliderPool[j], out dist, out normal) && dist < ground)
				{
					this.castAll[this.castAllCount].objType = colliderPool[j].objType;
					this.castAll[this.castAllCount].objId = colliderPool[j].objId;
					this.castAll[this.castAllCount].rch.dist = dist;
					this.castAll[this.castAllCount].rch.point = ray.GetPoint(dist);
					this.castAll[this.castAllCount].rch.normal = normal;
					this.castAllCount++;
					// castCollider follows the nearest hit found so far, which normally becomes
					// castAll[0] after the sort.
					if (this.castCollider.idType == 0 || dist < this.castHit.dist)
					{
						this.castCollider = colliderPool[j];
						this.castHit = this.castAll[this.castAllCount - 1].rch;
					}
				}
			}
		}
		Array.Sort<RaycastData>(this.castAll, 0, this.castAllCount, Comparer<RaycastData>.Create((RaycastData x, RaycastData y) => x.rch.dist.CompareTo(y.rch.dist)));
		if (this.castAllCount == 0)
		{
			return;
		}
		RaycastData first = this.castAll[0];
		// Boxes report their full size from the half extents ext. Other shapes report a cube of
		// their diameter.
		this.castObjectSize = (this.castCollider.shape == EColliderShape.Box) ? (this.castCollider.ext * 2f) : (Vector3.one * (this.castCollider.radius * 2f));
		// Other object types leave castObjectPos at zero, though castAll still lists them.
		switch (first.objType)
		{
		case EObjectType.Entity:
			this.castEntity = factory.entityPool[first.objId];
			this.castObjectPos = this.castEntity.pos;
			break;
		case EObjectType.Prebuild:
			this.castPrebuild = factory.prebuildPool[first.objId];
			this.castObjectPos = this.castPrebuild.pos;
			break;
		case EObjectType.Vein:
			this.castVein = factory.veinPool[first.objId];
			this.castObjectPos = this.castVein.pos;
			break;
		case EObjectType.Vegetable:
			this.castVege = factory.vegePool[first.objId];
			this.castObjectPos = this.castVege.pos;
			break;
		}
	}

	// where the ray first meets the ground at the planet's heights (maxDist if nowhere before): stepped through the shell the heights lie in, then halved down to the crossing
	private float CastGround(Ray ray, float maxDist)
	{
		PlanetRawData data = this.planet.data;
		// This is a ray–sphere test against the shell's outer sphere (Unity rays have unit
		// direction): disc = b² − (|o|² − r²). A negative disc, or a far root behind the origin,
		// means the ray never enters.
		float top = this.planet.realRadius + RaycastLogic.kGroundShell;
		float b = Vector3.Dot(ray.origin, ray.direction);
		float disc = b * b - (ray.origin.sqrMagnitude - top * top);
		if (data == null || disc < 0f || -b + Mathf.Sqrt(disc) < 0f)
		{
			return maxDist;
		}
		float far = Mathf.Min(maxDist, -b + Mathf.Sqrt(disc));
		// Marching starts where the ray enters the shell, or at the origin when the camera is
		// already inside it.
		float near = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
		for (float t = near; t < far; t += 0.5f)
		{
			Vector3 p = ray.GetPoint(t);
			// The first sample at or under the ground brackets the crossing between it and the
			// sample before.
			if (p.magnitude <= RaycastLogic.GroundHeight(this.planet, p))
			{
				float above = Mathf.Max(near, t - 0.5f);
				// Eight halvings shrink the 0.5 bracket to 0.5/256 ≈ 0.002, and t always stays on
				// the under-ground side.
				for (int i = 0; i < 8; i++)
				{
					p = ray.GetPoint((above + t) * 0.5f);
					if (p.magnitude <= RaycastLogic.GroundHeight(this.planet, p))
					{
						t = (above + t) * 0.5f;
					}
					else
					{
						above = (above + t) * 0.5f;
					}
				}
				return t;
			}
		}
		return maxDist;
	}

	// the ground's distance from the planet's centre under a point: a gas giant's is its radius
	public static float GroundHeight(PlanetData planet, Vector3 p)
	{
		return (planet.type == EPlanetType.Gas || planet.data == null) ? planet.realRadius : (planet.data.QueryModifiedHeight(p) * planet.scale);
	}

	// the heights lie within this many metres of the planet's radius
	private const float kGroundShell = 20f;

	// a ray that misses the sphere around a collider misses it; a box is cast in its own frame, a sphere or a capsule as that sphere
	private static bool Cast(Ray ray, ref ColliderData collider, out float dist, out Vector3 normal)
	{
		dist = 0f;
		normal = Vector3.zero;
		// Bounding radius: a sphere uses its radius, and other shapes add the length of ext to it.
		float r = collider.radius + ((collider.shape != EColliderShape.Sphere) ? collider.ext.magnitude : 0f);
		Vector3 oc = ray.origin - collider.pos;
		float b = Vector3.Dot(oc, ray.direction);
		float disc = b * b - (oc.sqrMagnitude - r * r);
		if (disc < 0f || -b + Mathf.Sqrt(disc) < 0f)
		{
			return false;
		}
		if (collider.shape == EColliderShape.Box)
		{
			// Slab test in the box's own frame: each axis narrows [near, far]. The axis that last
			// raised near is the face hit, and its normal points against the ray along that axis.
			// An origin inside the box leaves near at 0 and no axis chosen, giving dist 0 and a
			// zero normal.
			Quaternion inv = Quaternion.Inverse(collider.q);
			Vector3 o = inv * (ray.origin - collider.pos);
			Vector3 d = inv * ray.direction;
			float near = 0f;
			float far = 800f;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				// A ray parallel to this axis misses unless the origin lies between the two slabs.
				if (Mathf.Abs(d[i]) < 1E-09f)
				{
					if (Mathf.Abs(o[i]) > collider.ext[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (-collider.ext[i] - o[i]) / d[i];
				float t2 = (collider.ext[i] - o[i]) / d[i];
				if (Mathf.Min(t1, t2) > near)
				{
					near = Mathf.Min(t1, t2);
					axis = i;
				}
				far = Mathf.Min(far, Mathf.Max(t1, t2));
				if (near > far)
				{
					return false;
				}
			}
			Vector3 n = Vector3.zero;
			if (axis >= 0)
			{
				n[axis] = -Mathf.Sign(d[axis]);
			}
			dist = near;
			normal = collider.q * n;
			return true;
		}
		// The near root is clamped to 0 when the origin is inside the sphere. The normal points
		// out from the collider's centre.
		dist = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
		normal = (ray.GetPoint(dist) - collider.pos).normalized;
		return true;
	}

	public void Free()
	{
		// GameTick reads planet and castAll, so it must not run after this.
		this.planet = null;
		this.castAll = null;
		this.castAllCount = 0;
	}
}
