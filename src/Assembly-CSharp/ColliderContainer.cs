/*
 * A pool of ColliderData whose index doubles as the collider's id. Slot 0 is never handed out,
 * freed slots are kept on a recycle stack and reused first, and the arrays double when the next
 * new slot reaches capacity.
 */
using System;

public class ColliderContainer
{
	public ColliderData[] colliderPool;

	public int cursor = 1;

	public int capacity;

	public int[] recycle;

	public int recycleCursor;

	public ColliderContainer()
	{
		this.SetCapacity(4);
	}

	private void SetCapacity(int newCapacity)
	{
		ColliderData[] oldPool = this.colliderPool;
		this.colliderPool = new ColliderData[newCapacity];
		this.recycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.colliderPool, (newCapacity > this.capacity) ? this.capacity : newCapacity);
		}
		this.capacity = newCapacity;
	}

	public int AddColliderData(ColliderData collider)
	{
		int index;
		if (this.recycleCursor > 0)
		{
			// Freed slots come back last-freed first, before any new slot is used.
			index = this.recycle[--this.recycleCursor];
		}
		else
		{
			index = this.cursor++;
			// Growth runs only when the recycle stack is empty, so SetCapacity replacing the
			// recycle array loses nothing. With capacity 4, the fourth new add gets index 4, and
			// the pool doubles to 8 before the write.
			if (index == this.capacity)
			{
				this.SetCapacity(this.capacity * 2);
			}
		}
		// A nonzero idType marks a used slot. RemoveColliderData checks it, so a slot cannot be
		// recycled twice.
		collider.idType = index;
		this.colliderPool[index] = collider;
		return index;
	}

	public void RemoveColliderData(int index)
	{
		if (index > 0 && index < this.cursor && this.colliderPool[index].idType != 0)
		{
			this.colliderPool[index] = default(ColliderData);
			this.recycle[this.recycleCursor++] = index;
		}
	}

	public void Free()
	{
		this.colliderPool = null;
		this.recycle = null;
		this.cursor = 1;
		this.capacity = 0;
		this.recycleCursor = 0;
	}
}
