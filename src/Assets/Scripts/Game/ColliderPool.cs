/*
 * Keeps one stack each of spare box, capsule and sphere colliders under a single scene object, so
 * colliders can be reused instead of being created and destroyed each time. Create adds the
 * component to a new GameObject. Awake then publishes it as the static instance, sizes each stack
 * to 128 slots and reads the three prefabs from Configs.builtin. TakeCollider pops a spare of the
 * shape named in the ColliderData, or instantiates one from the prefab when that stack is empty,
 * then sets its trigger flag, layer and geometry and activates it. PutCollider deactivates a
 * collider and pushes it back, growing the stack when needed. Both static calls return at once, or
 * return null, when no instance exists.
 */
using System;
using UnityEngine;

public class ColliderPool : MonoBehaviour {
	//原始控制器
	BoxCollider bcPrefab;
	CapsuleCollider ccPrefab;
	SphereCollider scPrefab;
	//控制器池
	BoxCollider[] bcPool;
	CapsuleCollider[] ccPool;
	SphereCollider[] scPool;
	//容量
	int bcCap;
	int ccCap;
	int scCap;
	//游标
	int bcCursor;
	int ccCursor;
	int scCursor;
	//pool
	public static ColliderPool instance { get; private set; }
	public static void Create()
	{
		if (instance != null)
		{
			Debug.LogWarning("Collider pool already exist!");
			return;
		}
		GameObject gameObject = new GameObject("Planet Collider Pool");
		gameObject.AddComponent<ColliderPool>();
	}
	public static void Destroy()
	{
		if (instance != null)
		{
			UnityEngine.Object.Destroy(instance.gameObject);
		}
	}
	void Awake() {
		instance = this;
		SetBCapacity(128);
		SetCCapacity(128);
		SetSCapacity(128);
		this.bcPrefab = Configs.builtin.boxColliderPrefab;
		this.ccPrefab = Configs.builtin.capsuleColliderPrefab;
		this.scPrefab = Configs.builtin.sphereColliderPrefab;
	}
	void OnDestroy() {
		instance = null;
		bcPool = null;
		ccPool = null;
		scPool = null;
	}
	/// <summary>
	/// Replaces the stack with a new array of newCapacity and copies the first min(old capacity,
	/// newCapacity) entries. On the first call from Awake the old array is null and the capacity is
	/// 0, so nothing is copied.
	/// </summary>
	void SetBCapacity(int newCapacity) {
		BoxCollider[] bcPoolOld = bcPool;
		bcPool = new BoxCollider[newCapacity];
		if (bcPoolOld != null) {
			Array.Copy(bcPoolOld, bcPool, newCapacity > bcCap ? bcCap : newCapacity);
		}
		bcCap = newCapacity;
	}
	void SetCCapacity(int newCapacity) {
		CapsuleCollider[] ccPoolOld = ccPool;
		ccPool = new CapsuleCollider[newCapacity];
		if (ccPoolOld != null) {
			Array.Copy(ccPoolOld, ccPool, newCapacity > ccCap ? ccCap : newCapacity);
		}
		ccCap = newCapacity;
	}
	void SetSCapacity(int newCapacity) {
		SphereCollider[] scPoolOld = scPool;
		scPool = new SphereCollider[newCapacity];
		if (scPoolOld != null) {
			Array.Copy(scPoolOld, scPool, newCapacity > scCap ? scCap : newCapacity);
		}
		scCap = newCapacity;
	}
	public static Collider TakeCollider(ColliderData cdata) {
		if (instance == null) return null;
		if (cdata.shape == EColliderShape.Box) {
			BoxCollider bc = null;
			// The cursor is decremented first, so the top spare sits at cursor minus one.
			if (instance.bcCursor > 0) {
				bc = instance.bcPool[--instance.bcCursor];
			} else {
				// New colliders are parented to the pool object without keeping their world
				// position, so they live under it in the hierarchy.
				bc = UnityEngine.Object.Instantiate(instance.bcPrefab);
				bc.transform.SetParent(instance.transform, false);
			}
			// Build and Through usages become triggers. The layer depends on usage first, and on
			// objType only for usages other than Build.
			bc.isTrigger = (cdata.usage == EColliderUsage.Build || cdata.usage == EColliderUsage.Through);
			if (cdata.usage == EColliderUsage.Build) {
				bc.gameObject.layer = 17;
			} else if (cdata.objType == EObjectType.None) {
				bc.gameObject.layer = 12;
			} else if (cdata.objType == EObjectType.Vegetable) {
				bc.gameObject.layer = 10;
			} else if (cdata.objType == EObjectType.Vein) {
				bc.gameObject.layer = 11;
			} else {
				bc.gameObject.layer = 0;
			}
			bc.transform.position = cdata.pos;
			bc.transform.rotation = cdata.q;
			// ext holds half extents, so the size doubles it: ext (1, 0.5, 2) gives size (2, 1,
			// 4).
			bc.size = cdata.ext * 2f;
			bc.gameObject.SetActive(true);
			return bc;
		} else if (cdata.shape == EColliderShape.Capsule) {
			CapsuleCollider cc = null;
			if (instance.ccCursor > 0) {
				cc = instance.ccPool[--instance.ccCursor];
			} else {
				cc = UnityEngine.Object.Instantiate(instance.ccPrefab);
				cc.transform.SetParent(instance.transform, false);
			}
			float extLen = cdata.ext.magnitude;
			cc.isTrigger = (cdata.usage == EColliderUsage.Build || cdata.usage == EColliderUsage.Through);
			if (cdata.usage == EColliderUsage.Build) {
				cc.gameObject.layer = 17;
			} else if (cdata.objType == EObjectType.None) {
				cc.gameObject.layer = 12;
			} else if (cdata.objType == EObjectType.Vegetable) {
				cc.gameObject.layer = 10;
			} else if (cdata.objType == EObjectType.Vein) {
				cc.gameObject.layer = 11;
			} else {
				cc.gameObject.layer = 0;
			}
			// Direction 1 is the local Y axis, which the next lines turn onto ext so the capsule
			// lies along it.
			cc.direction = 1;
			cc.transform.position = cdata.pos;
			if (extLen > 0f) {
				cc.transform.up = cdata.ext / extLen;
				// The height covers ext on both sides of pos plus both end caps: radius 0.5 and
				// ext length 1 give height 3. With zero ext the capsule becomes a sphere of the
				// given radius and keeps whatever rotation it had before.
				cc.height = (cdata.radius + extLen) * 2f;
			} else {
				cc.height = cdata.radius * 2f;
			}
			cc.radius = cdata.radius;
			cc.gameObject.SetActive(true);
			return cc;
		} else if (cdata.shape == EColliderShape.Sphere) {
			SphereCollider sc = null;
			if (instance.scCursor > 0) {
				sc = instance.scPool[--instance.scCursor];
			} else {
				sc = UnityEngine.Object.Instantiate(instance.scPrefab);
				sc.transform.SetParent(instance.transform, false);
			}
			sc.isTrigger = (cdata.usage == EColliderUsage.Build || cdata.usage == EColliderUsage.Through);
			if (cdata.usage == EColliderUsage.Build) {
				sc.gameObject.layer = 17;
			} else if (cdata.objType == EObjectType.None) {
				sc.gameObject.layer = 12;
			} else if (cdata.objType == EObjectType.Vegetable) {
				sc.gameObject.layer = 10;
			} else if (cdata.objType == EObjectType.Vein) {
				sc.gameObject.layer = 11;
			} else {
				sc.gameObject.layer = 0;
			}
			sc.transform.position = cdata.pos;
			sc.radius = cdata.radius;
			sc.gameObject.SetActive(true);
			return sc;
		} else {
			// Unknown shapes yield null, so ColliderObject.collider can end up null.
			return null;
		}
	}
	/// <summary>
	/// The stack is doubled right after the push that fills its last slot, so there is always a
	/// free slot for the next push: with capacity 128, the 128th push raises it to 256. Colliders
	/// of any other type are destroyed instead of pooled.
	/// </summary>
	public static void PutCollider(Collider c) {
		if (instance == null) return;
		c.gameObject.SetActive(false);
		if (c is BoxCollider) {
			instance.bcPool[instance.bcCursor++] = (c as BoxCollider);
			if (instance.bcCursor == instance.bcCap) {
				instance.SetBCapacity(instance.bcCap * 2);
			}
		} else if (c is CapsuleCollider) {
			instance.ccPool[instance.ccCursor++] = (c as CapsuleCollider);
			if (instance.ccCursor == instance.ccCap) {
				instance.SetCCapacity(instance.ccCap * 2);
			}
		} else if (c is SphereCollider) {
			instance.scPool[instance.scCursor++] =  (c as SphereCollider);
			if (instance.scCursor == instance.scCap) {
				instance.SetSCapacity(instance.scCap * 2);
			}
		} else {
			UnityEngine.Object.Destroy(c.gameObject);
		}
	}
}
