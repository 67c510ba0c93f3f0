/*
 * Wraps an id and a live flag around a collider taken from ColliderPool for the given
 * ColliderData.
 */
using UnityEngine;

public class ColliderObject {
	public int id;
	public bool live;
	public Collider collider;
	public ColliderObject(int _id, ColliderData _cdata) {
		this.id = _id;
		this.live = true;
		this.collider = ColliderPool.TakeCollider(_cdata);
	}
}
