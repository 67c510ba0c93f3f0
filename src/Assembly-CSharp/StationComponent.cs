using System;
using System.IO;

public class StationComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public SlotData[] slots;

	public StationStore[] storage;

	public int[] needs;

	public int warperCount;

	public int warperMaxCount;

	public const int kStoreCount = 5;

	public const int kStoreMax = 5000;

	public void Init(int _id, int _entityId, int _pcId, int slotCount)
	{
		this.id = _id;
		this.entityId = _entityId;
		this.pcId = _pcId;
		this.slots = new SlotData[slotCount];
		this.storage = new StationStore[StationComponent.kStoreCount];
		for (int i = 0; i < this.storage.Length; i++)
		{
			this.storage[i].max = StationComponent.kStoreMax;
		}
		this.needs = new int[6];
		this.warperCount = 0;
		this.warperMaxCount = 50;
	}

	public void Free()
	{
		this.id = 0;
		this.entityId = 0;
		this.pcId = 0;
		this.slots = null;
		this.storage = null;
		this.needs = null;
	}

	public void UpdateNeeds()
	{
		for (int i = 0; i < this.needs.Length; i++)
		{
			this.needs[i] = (i < this.storage.Length && this.storage[i].itemId > 0 && this.storage[i].count < this.storage[i].max) ? this.storage[i].itemId : 0;
		}
	}

	public int AddItem(int itemId, int count)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			if (this.storage[i].itemId == itemId)
			{
				int add = this.storage[i].max - this.storage[i].count;
				add = (add < count) ? add : count;
				this.storage[i].count += add;
				return add;
			}
		}
		return 0;
	}

	public void TakeItem(ref int itemId, ref int count)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			if (this.storage[i].itemId > 0 && this.storage[i].count > 0 && (itemId == 0 || this.storage[i].itemId == itemId))
			{
				itemId = this.storage[i].itemId;
				count = (count < this.storage[i].count) ? count : this.storage[i].count;
				this.storage[i].count -= count;
				return;
			}
		}
		itemId = 0;
		count = 0;
	}

	public void TakeItem(ref int itemId, ref int count, int[] needs)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			int storeItem = this.storage[i].itemId;
			if (storeItem > 0 && this.storage[i].count > 0 && (itemId == 0 || storeItem == itemId) && Array.IndexOf(needs, storeItem) >= 0)
			{
				itemId = storeItem;
				count = (count < this.storage[i].count) ? count : this.storage[i].count;
				this.storage[i].count -= count;
				return;
			}
		}
		itemId = 0;
		count = 0;
	}

	public void UpdateBelts(CargoTraffic traffic)
	{
		for (int i = 0; i < this.slots.Length; i++)
		{
			int beltId = this.slots[i].beltId;
			if (beltId <= 0)
			{
				continue;
			}
			if (this.slots[i].dir == IODir.Output)
			{
				int index = this.slots[i].storageIdx - 1;
				if (index >= 0 && index < this.storage.Length && this.storage[index].count > 0 && traffic.TryInsertItemAtHead(beltId, this.storage[index].itemId))
				{
					this.storage[index].count--;
				}
			}
			else if (this.slots[i].dir == IODir.Input)
			{
				int itemId = traffic.GetItemIdAtRear(beltId);
				if (itemId > 0 && this.AddItem(itemId, 1) == 1)
				{
					traffic.TryPickItemAtRear(beltId, itemId, null);
				}
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.warperCount);
		w.Write(this.warperMaxCount);
		w.Write(this.slots.Length);
		for (int i = 0; i < this.slots.Length; i++)
		{
			w.Write((int)this.slots[i].dir);
			w.Write(this.slots[i].beltId);
			w.Write(this.slots[i].storageIdx);
			w.Write(this.slots[i].counter);
		}
		w.Write(this.storage.Length);
		for (int i = 0; i < this.storage.Length; i++)
		{
			w.Write(this.storage[i].itemId);
			w.Write(this.storage[i].count);
			w.Write(this.storage[i].max);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.warperCount = r.ReadInt32();
		this.warperMaxCount = r.ReadInt32();
		this.slots = new SlotData[r.ReadInt32()];
		for (int i = 0; i < this.slots.Length; i++)
		{
			this.slots[i].dir = (IODir)r.ReadInt32();
			this.slots[i].beltId = r.ReadInt32();
			this.slots[i].storageIdx = r.ReadInt32();
			this.slots[i].counter = r.ReadInt32();
		}
		this.storage = new StationStore[r.ReadInt32()];
		for (int i = 0; i < this.storage.Length; i++)
		{
			this.storage[i].itemId = r.ReadInt32();
			this.storage[i].count = r.ReadInt32();
			this.storage[i].max = r.ReadInt32();
		}
		this.needs = new int[6];
	}
}
