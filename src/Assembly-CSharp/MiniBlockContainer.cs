/*
 * Keeps a pool of mini blocks addressed by index, with index 0 never handed out. Removed indices
 * go onto a recycle stack and are reused before new ones, and the pool doubles when the next new
 * index reaches its capacity. The recycle array is resized together with the pool.
 */
using System;
using UnityEngine;

public class MiniBlockContainer
{
	public MiniBlock[] blockPool;

	public int blockCursor = 1;

	private int blockCapacity;

	private int[] blockRecycle;

	private int blockRecycleCursor;

	public MiniBlockContainer()
	{
		this.SetCapacity(256);
	}

	private void SetCapacity(int newCapacity)
	{
		MiniBlock[] oldPool = this.blockPool;
		this.blockPool = new MiniBlock[newCapacity];
		this.blockRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			// Copies as many entries as fit into the new pool, which is the whole old pool when it
			// grows.
			Array.Copy(oldPool, this.blockPool, (newCapacity > this.blockCapacity) ? this.blockCapacity : newCapacity);
		}
		this.blockCapacity = newCapacity;
	}

	public int AddMiniBlock(int entityId, int type, Vector3 pos, Quaternion rot, Vector3 size)
	{
		int blockId;
		if (this.blockRecycleCursor > 0)
		{
			blockId = this.blockRecycle[--this.blockRecycleCursor];
		}
		else
		{
			blockId = this.blockCursor++;
			// Grows before the write below, since blockId equal to the old capacity would be out
			// of range.
			if (blockId == this.blockCapacity)
			{
				this.SetCapacity(this.blockCapacity * 2);
			}
		}
		this.blockPool[blockId].entityId = entityId;
		this.blockPool[blockId].type = type;
		this.blockPool[blockId].position = pos;
		this.blockPool[blockId].rotation = rot;
		this.blockPool[blockId].scale = size;
		return blockId;
	}

	public void RemoveMiniBlock(int id)
	{
		// Only a live slot is cleared and recycled. Clearing sets its entityId to 0, so a second
		// removal of the same id is ignored and the id is never stacked twice.
		if (id > 0 && id < this.blockCursor && this.blockPool[id].entityId != 0)
		{
			this.blockPool[id] = default(MiniBlock);
			this.blockRecycle[this.blockRecycleCursor++] = id;
		}
	}

	public void Draw(Camera cam)
	{
	}

	public void Free()
	{
		this.blockPool = null;
		this.blockRecycle = null;
		this.blockCursor = 1;
		this.blockCapacity = 0;
		this.blockRecycleCursor = 0;
	}
}
