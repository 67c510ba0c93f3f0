/*
 * Keeps two pools for a planet's factory, one of storage components and one of tank components.
 * Each pool has a cursor for the next never-used id, a capacity that doubles when the cursor
 * reaches it, and a stack of freed ids that are reused first. Id 0 means "none", so slot 0 stays
 * unused and every loop starts at 1. Export and Import write and read both pools in one fixed
 * order. After loading, Import rebuilds links between stacked storages. GameTick refreshes storage
 * signs and animations, and steps each live tank.
 */
using System;
using System.IO;

public class FactoryStorage
{
	public PlanetData planet;

	public PlanetFactory factory;

	public StorageComponent[] storagePool;

	public int storageCursor = 1;

	private int storageCapacity;

	/// <summary>
	/// Stack of freed storage ids, where storageRecycleCursor is the number of entries. The most
	/// recently freed id is handed out first.
	/// </summary>
	private int[] storageRecycle;

	private int storageRecycleCursor;

	public TankComponent[] tankPool;

	public int tankCursor = 1;

	private int tankCapacity;

	private int[] tankRecycle;

	private int tankRecycleCursor;

	public FactoryStorage(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.SetStorageCapacity(64);
		this.SetTankCapacity(256);
	}

	/// <summary>
	/// Pools stay null here. Import must run before anything else, because it allocates the arrays
	/// through SetStorageCapacity and SetTankCapacity.
	/// </summary>
	public FactoryStorage(PlanetData _planet, bool import)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
	}

	/// <summary>
	/// Storage components are freed one by one, but the tank pool is only dropped. Both cursors
	/// return to 1 so the reserved slot 0 convention still holds.
	/// </summary>
	public void Free()
	{
		for (int i = 0; i < this.storagePool.Length; i++)
		{
			if (this.storagePool[i] != null)
			{
				this.storagePool[i].Free();
				this.storagePool[i] = null;
			}
		}
		this.storagePool = null;
		this.storageCursor = 1;
		this.storageCapacity = 0;
		this.storageRecycle = null;
		this.storageRecycleCursor = 0;
		this.tankPool = null;
		this.tankCursor = 1;
		this.tankCapacity = 0;
		this.tankRecycle = null;
		this.tankRecycleCursor = 0;
	}

	/// <summary>
	/// Order of fields: a leading 0, then the storage cursor, capacity and recycle count, then each
	/// storage slot, then the recycled storage ids. After that come the tank capacity, cursor and
	/// recycle count (capacity first here, unlike storage), every tank slot, and the recycled tank
	/// ids. Import reads them in exactly this order.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.storageCursor);
		w.Write(this.storageCapacity);
		w.Write(this.storageRecycleCursor);
		for (int i = 1; i < this.storageCursor; i++)
		{
			// A freed slot has id 0, so it does not match its index and is written as a single 0
			// marker. With cursor 4 and slot 2 freed, the output is "1,size,data,0,3,size,data".
			if (this.storagePool[i] != null && this.storagePool[i].id == i)
			{
				w.Write(i);
				w.Write(this.storagePool[i].size);
				this.storagePool[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int j = 0; j < this.storageRecycleCursor; j++)
		{
			w.Write(this.storageRecycle[j]);
		}
		w.Write(this.tankCapacity);
		w.Write(this.tankCursor);
		w.Write(this.tankRecycleCursor);
		for (int k = 1; k < this.tankCursor; k++)
		{
			this.tankPool[k].Export(w);
		}
		for (int l = 0; l < this.tankRecycleCursor; l++)
		{
			w.Write(this.tankRecycle[l]);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.storageCursor = r.ReadInt32();
		// Capacity must be set before slots or recycle ids are read, because SetStorageCapacity
		// allocates both arrays.
		this.SetStorageCapacity(r.ReadInt32());
		this.storageRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.storageCursor; i++)
		{
			int slotId = r.ReadInt32();
			if (slotId != 0)
			{
				Assert.True(slotId == i);
				int size = r.ReadInt32();
				this.storagePool[i] = new StorageComponent(size);
				this.storagePool[i].Import(r);
			}
		}
		for (int j = 0; j < this.storageRecycleCursor; j++)
		{
			this.storageRecycle[j] = r.ReadInt32();
		}
		// Runs only after every slot is loaded, because a stack can reach storages stored later in
		// the pool. Any storage whose bottom, top or neighbour references are unset has its whole
		// stack relinked.
		for (int k = 1; k < this.storageCursor; k++)
		{
			StorageComponent storageComponent = this.storagePool[k];
			if (storageComponent != null && storageComponent.id == k && (storageComponent.bottom == 0 || storageComponent.top == 0 || storageComponent.bottomStorage == null || storageComponent.topStorage == null))
			{
				this.ArrangeStorageConns(storageComponent.entityId);
			}
		}
		int capacity = r.ReadInt32();
		this.SetTankCapacity(capacity);
		this.tankCursor = r.ReadInt32();
		this.tankRecycleCursor = r.ReadInt32();
		for (int l = 1; l < this.tankCursor; l++)
		{
			// Every tank slot is read, including freed ones, because Export writes them all
			// without markers.
			this.tankPool[l].Import(r);
		}
		for (int m = 0; m < this.tankRecycleCursor; m++)
		{
			this.tankRecycle[m] = r.ReadInt32();
		}
	}

	/// <summary>
	/// First walks down through connector 14 while it is an input fed by another object's connector
	/// 15, which finds the bottom entity. It then walks up through 15 to 14 outputs to find the
	/// top. Finally it steps from bottom to top, setting previous, next, bottom and top on each
	/// storage. For stacked A, B, C: A gets previous 0 and next B, B gets A and C, C gets B and 0,
	/// and all three get bottom A and top C.
	/// </summary>
	public void ArrangeStorageConns(int entityId)
	{
		bool isOutput;
		int otherObjId;
		int otherSlot;
		int bottomEntityId = entityId;
		int topEntityId = entityId;
		int guard = 0;
		while (true)
		{
			this.factory.ReadObjectConn(bottomEntityId, 14, out isOutput, out otherObjId, out otherSlot);
			if (!isOutput && otherObjId > 0 && otherSlot == 15)
			{
				bottomEntityId = otherObjId;
			}
			else
			{
				break;
			}
			// The counter stops a cyclic connection from looping forever by breaking after 258
			// steps.
			if (guard++ > 256)
			{
				Assert.CannotBeReached();
				break;
			}
		}
		guard = 0;
		while (true)
		{
			this.factory.ReadObjectConn(topEntityId, 15, out isOutput, out otherObjId, out otherSlot);
			if (isOutput && otherObjId > 0 && otherSlot == 14)
			{
				topEntityId = otherObjId;
			}
			else
			{
				break;
			}
			if (guard++ > 256)
			{
				Assert.CannotBeReached();
				break;
			}
		}
		guard = 0;
		int cursorEntityId = bottomEntityId;
		int previousStorageId = 0;
		int bottomStorageId = this.factory.entityPool[bottomEntityId].storageId;
		int topStorageId = this.factory.entityPool[topEntityId].storageId;
		Assert.Positive(bottomStorageId);
		Assert.Positive(topStorageId);
		while (true)
		{
			this.factory.ReadObjectConn(cursorEntityId, 15, out isOutput, out otherObjId, out otherSlot);
			if (isOutput && otherObjId > 0 && otherSlot == 14)
			{
				int currentStorageId = this.factory.entityPool[cursorEntityId].storageId;
				StorageComponent storageComponent = this.storagePool[currentStorageId];
				cursorEntityId = otherObjId;
				int nextStorageId = this.factory.entityPool[cursorEntityId].storageId;
				Assert.NotNull(storageComponent);
				if (storageComponent != null)
				{
					storageComponent.previous = previousStorageId;
					storageComponent.next = nextStorageId;
					storageComponent.bottom = bottomStorageId;
					storageComponent.top = topStorageId;
					storageComponent.FindConnRefs(this.storagePool);
				}
				previousStorageId = currentStorageId;
			}
			else
			{
				// No upward link means this is the top storage, so next is 0.
				int lastStorageId = this.factory.entityPool[cursorEntityId].storageId;
				StorageComponent storageComponent2 = this.storagePool[lastStorageId];
				Assert.NotNull(storageComponent2);
				if (storageComponent2 != null)
				{
					storageComponent2.previous = previousStorageId;
					storageComponent2.next = 0;
					storageComponent2.bottom = bottomStorageId;
					storageComponent2.top = topStorageId;
					storageComponent2.FindConnRefs(this.storagePool);
				}
				break;
			}
			if (guard++ > 256)
			{
				Assert.CannotBeReached();
				break;
			}
		}
	}

	/// <summary>
	/// The recycle array is replaced, not copied. This is only reached from Import before recycle
	/// ids are read, or in NewStorageComponent when the recycle stack is empty. At most the old
	/// capacity is copied, so a shrink truncates the pool.
	/// </summary>
	private void SetStorageCapacity(int newCapacity)
	{
		StorageComponent[] oldPool = this.storagePool;
		this.storagePool = new StorageComponent[newCapacity];
		this.storageRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.storagePool, (newCapacity > this.storageCapacity) ? this.storageCapacity : newCapacity);
		}
		this.storageCapacity = newCapacity;
	}

	/// <summary>
	/// A recycled id is used first, and its existing object is reused and resized. Otherwise the
	/// cursor id is taken, and the pool is doubled when that id equals the capacity; for example,
	/// id 64 with capacity 64 becomes capacity 128. The entity's storageId is set to the id
	/// returned.
	/// </summary>
	public StorageComponent NewStorageComponent(int entityId, int size)
	{
		int storageId;
		if (this.storageRecycleCursor > 0)
		{
			int[] recycle = this.storageRecycle;
			int recycleIndex;
			this.storageRecycleCursor = recycleIndex = this.storageRecycleCursor - 1;
			storageId = recycle[recycleIndex];
			StorageComponent storageComponent = this.storagePool[storageId];
			if (storageComponent == null)
			{
				storageComponent = new StorageComponent(size);
				this.storagePool[storageId] = storageComponent;
			}
			storageComponent.entityId = entityId;
			storageComponent.id = storageId;
			storageComponent.SetSize(size);
			this.factory.entityPool[entityId].storageId = storageId;
			return storageComponent;
		}
		int previousCursor;
		this.storageCursor = (previousCursor = this.storageCursor) + 1;
		int newId = previousCursor;
		if (newId == this.storageCapacity)
		{
			this.SetStorageCapacity(this.storageCapacity * 2);
		}
		StorageComponent storageComponent2 = this.storagePool[newId];
		if (storageComponent2 == null)
		{
			storageComponent2 = new StorageComponent(size);
			this.storagePool[newId] = storageComponent2;
		}
		storageComponent2.entityId = entityId;
		storageComponent2.id = newId;
		storageComponent2.SetSize(size);
		this.factory.entityPool[entityId].storageId = newId;
		return storageComponent2;
	}

	/// <summary>
	/// The object stays in the pool with id 0 so that NewStorageComponent can reuse it. The id
	/// check stops the same id being pushed onto the recycle stack twice.
	/// </summary>
	public void RemoveStorageComponent(int id)
	{
		if (this.storagePool[id] != null && this.storagePool[id].id != 0)
		{
			this.storagePool[id].entityId = 0;
			this.storagePool[id].id = 0;
			this.storagePool[id].SetEmpty();
			this.storageRecycle[this.storageRecycleCursor++] = id;
		}
	}

	private void SetTankCapacity(int newCapacity)
	{
		TankComponent[] oldPool = this.tankPool;
		this.tankPool = new TankComponent[newCapacity];
		this.tankRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.tankPool, (newCapacity > this.tankCapacity) ? this.tankCapacity : newCapacity);
		}
		this.tankCapacity = newCapacity;
	}

	/// <summary>
	/// Uses the same id scheme as storages. All belt, fluid and switch fields are reset because
	/// recycled slots keep their old values. isBottom starts true until SetTankNextTarget places
	/// another tank below this one.
	/// </summary>
	public int NewTankComponent(int entityId, int fCount)
	{
		int tankId = 0;
		if (this.tankRecycleCursor > 0)
		{
			tankId = this.tankRecycle[this.tankRecycleCursor - 1];
			this.tankRecycleCursor--;
		}
		else
		{
			tankId = this.tankCursor++;
			if (tankId == this.tankCapacity)
			{
				this.SetTankCapacity(this.tankCapacity * 2);
			}
		}
		this.tankPool[tankId].id = tankId;
		this.tankPool[tankId].entityId = entityId;
		this.tankPool[tankId].belt0 = 0;
		this.tankPool[tankId].belt1 = 0;
		this.tankPool[tankId].belt2 = 0;
		this.tankPool[tankId].belt3 = 0;
		this.tankPool[tankId].isOutput0 = false;
		this.tankPool[tankId].isOutput1 = false;
		this.tankPool[tankId].isOutput2 = false;
		this.tankPool[tankId].isOutput3 = false;
		this.tankPool[tankId].fluidStorageCount = fCount;
		this.tankPool[tankId].currentCount = 0;
		this.tankPool[tankId].fluidId = 0;
		this.tankPool[tankId].outputSwitch = true;
		this.tankPool[tankId].inputSwitch = true;
		this.tankPool[tankId].isBottom = true;
		this.factory.entityPool[entityId].tankId = tankId;
		return tankId;
	}

	/// <summary>
	/// The id check prevents a second removal from recycling the same slot again.
	/// </summary>
	public void RemoveTankComponent(int id)
	{
		if (this.tankPool[id].id != 0)
		{
			this.tankPool[id].id = 0;
			this.tankPool[id].entityId = 0;
			this.tankPool[id].SetEmpty();
			this.tankRecycle[this.tankRecycleCursor++] = id;
		}
	}

	public void GameTick(long time, bool isActive)
	{
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		SignData[] entitySignPool = this.factory.entitySignPool;
		// Storages update only when active and on every tenth tick. The animation state is 1
		// unless searchStart is -1.
		if (isActive && time % 10L == 0L)
		{
			for (int i = 1; i < this.storageCursor; i++)
			{
				StorageComponent storageComponent = this.storagePool[i];
				if (storageComponent != null && storageComponent.id == i)
				{
					storageComponent.SetSkimSign(entitySignPool);
					entityAnimPool[storageComponent.entityId].state = (uint)((storageComponent.searchStart == -1) ? 0 : 1);
				}
			}
		}
		// Tanks tick every call, regardless of isActive.
		for (int j = 1; j < this.tankCursor; j++)
		{
			if (this.tankPool[j].id == j)
			{
				int entityId = this.tankPool[j].entityId;
				this.tankPool[j].GameTick(this.factory);
				this.tankPool[j].TickOutput(this.factory);
				if (this.tankPool[j].currentCount == 0)
				{
					this.tankPool[j].fluidId = 0;
				}
				// Fill fraction for the animation, for example 500 of 1000 gives 0.5. It is
				// skipped when the capacity is 0 to avoid dividing by zero.
				if (this.tankPool[j].fluidStorageCount != 0)
				{
					entityAnimPool[entityId].time = (float)this.tankPool[j].currentCount / (float)this.tankPool[j].fluidStorageCount;
				}
				entityAnimPool[entityId].state = ((this.tankPool[j].currentCount > 0) ? 1u : 0u);
				entityAnimPool[entityId].power = this.tankPool[j].fluidId;
			}
		}
	}

	/// <summary>
	/// Returns null for an out-of-range id or a freed slot.
	/// </summary>
	public StorageComponent GetStorageComponent(int id)
	{
		if (id <= 0 || id >= this.storageCursor)
		{
			return null;
		}
		StorageComponent storageComponent = this.storagePool[id];
		if (storageComponent != null && storageComponent.id == id)
		{
			return storageComponent;
		}
		return null;
	}

	/// <summary>
	/// Adds each non-empty grid's items into package and reports the amount added to UIItemup.Up.
	/// This method does not change the storage grids.
	/// </summary>
	public void TakeBackItems_Storage(StorageComponent package, int storageId)
	{
		if (storageId == 0)
		{
			return;
		}
		if (package == null)
		{
			return;
		}
		StorageComponent storageComponent = this.GetStorageComponent(storageId);
		if (storageComponent == null || storageComponent.id != storageId)
		{
			return;
		}
		for (int i = 0; i < storageComponent.size; i++)
		{
			if (storageComponent.grids[i].count > 0 && storageComponent.grids[i].itemId > 0)
			{
				int added = package.AddItemStacked(storageComponent.grids[i].itemId, storageComponent.grids[i].count);
				UIItemup.Up(storageComponent.grids[i].itemId, added);
			}
		}
	}

	/// <summary>
	/// Dry run on new components holding copied grid arrays. It returns false as soon as one stack
	/// does not fully fit, and returns true when the storage is empty.
	/// </summary>
	public bool TryTakeBackItems_Storage(StorageComponent package, int storageId)
	{
		if (storageId == 0)
		{
			return false;
		}
		if (package == null)
		{
			return false;
		}
		StorageComponent storageComponent = this.GetStorageComponent(storageId);
		if (storageComponent == null || storageComponent.id != storageId)
		{
			return false;
		}
		StorageComponent packageCopy = new StorageComponent(package.size);
		StorageComponent storageCopy = new StorageComponent(storageComponent.size);
		Array.Copy(package.grids, packageCopy.grids, package.size);
		Array.Copy(storageComponent.grids, storageCopy.grids, storageComponent.size);
		for (int i = 0; i < storageCopy.size; i++)
		{
			if (storageCopy.grids[i].count > 0 && storageCopy.grids[i].itemId > 0)
			{
				int count = storageCopy.grids[i].count;
				int added = packageCopy.AddItemStacked(storageCopy.grids[i].itemId, count);
				if (added < count)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// When the new next storage is valid, the whole stack is relinked from that storage's entity.
	/// Otherwise this storage's upward link is cut. An invalid storageId does nothing.
	/// </summary>
	public void SetStorageNext(int storageId, int nextStorageId)
	{
		if (storageId != 0 && this.storagePool[storageId] != null && this.storagePool[storageId].id == storageId)
		{
			if (nextStorageId != 0 && this.storagePool[nextStorageId] != null && this.storagePool[nextStorageId].id == nextStorageId)
			{
				this.ArrangeStorageConns(this.storagePool[nextStorageId].entityId);
				return;
			}
			this.storagePool[storageId].CutNext();
		}
	}

	/// <summary>
	/// An entity id of 0 clears only nextTankId. Otherwise the entity's tank becomes next, records
	/// this tank as its last, and is marked as not the bottom.
	/// </summary>
	public void SetTankNextTarget(int tankId, int nextEntityId)
	{
		if (tankId != 0 && this.tankPool[tankId].id == tankId)
		{
			if (nextEntityId == 0)
			{
				this.tankPool[tankId].nextTankId = 0;
				return;
			}
			int nextTankId = this.factory.entityPool[nextEntityId].tankId;
			this.tankPool[tankId].nextTankId = nextTankId;
			this.tankPool[nextTankId].lastTankId = tankId;
			this.tankPool[nextTankId].isBottom = false;
		}
	}

	/// <summary>
	/// Only slots 0 to 3 exist. A beltId of 0 is ignored; disconnection goes through
	/// DisconnectToTank.
	/// </summary>
	public void SetTankBelt(int tankId, int beltId, int slot, bool isOutput)
	{
		if (slot < 0 || slot > 3)
		{
			return;
		}
		if (tankId != 0 && this.tankPool[tankId].id == tankId && beltId != 0)
		{
			this.tankPool[tankId].AlterBelt(slot, beltId, isOutput);
		}
	}

	/// <summary>
	/// Every slot is checked, so a belt attached to more than one slot is cleared from each of
	/// them.
	/// </summary>
	public void DisconnectToTank(int tankId, int removingBeltId)
	{
		if (tankId == 0)
		{
			return;
		}
		if (this.tankPool[tankId].id != tankId)
		{
			return;
		}
		if (removingBeltId == 0)
		{
			return;
		}
		if (this.tankPool[tankId].belt0 == removingBeltId)
		{
			this.tankPool[tankId].AlterBelt(0, 0, false);
		}
		if (this.tankPool[tankId].belt1 == removingBeltId)
		{
			this.tankPool[tankId].AlterBelt(1, 0, false);
		}
		if (this.tankPool[tankId].belt2 == removingBeltId)
		{
			this.tankPool[tankId].AlterBelt(2, 0, false);
		}
		if (this.tankPool[tankId].belt3 == removingBeltId)
		{
			this.tankPool[tankId].AlterBelt(3, 0, false);
		}
	}
}
