/*
 * A container of fixed-size grids, each holding one item id and a count, optionally locked by a
 * filter to one item with its own stack size. The last bans grids are left out wherever useBan is
 * set. Adding first tops up partial stacks of the item and then fills empty grids in order, while
 * taking scans from the tail. Storages can be chained into a stack through previous, next, bottom
 * and top ids, and FindConnRefs rebuilds the object references from those ids. Changes go through
 * NotifyStorageChange, which resets the cached indices and raises onStorageChange.
 */
using System;
using System.IO;

public class StorageComponent
{
	public struct GRID
	{
		public int itemId;

		public int filter;

		public int count;

		public int stackSize;
	}

	public int id;

	public int entityId;

	public int previous;

	public int next;

	public int bottom;

	public int top;

	public EStorageType type;

	public int size;

	/// <summary>
	/// The number of grids at the end that are excluded when useBan is true, kept within 0..size.
	/// </summary>
	public int bans;

	public GRID[] grids;

	public int lastFullItem;

	public int lastEmptyItem;

	public int searchStart;

	public StorageComponent previousStorage;

	public StorageComponent nextStorage;

	public StorageComponent bottomStorage;

	public StorageComponent topStorage;

	public event Action onStorageChange;

	public StorageComponent(int _size)
	{
		this.size = _size;
		this.grids = new GRID[_size];
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
		this.searchStart = -1;
	}

	public void SetSize(int _size)
	{
		GRID[] oldGrids = this.grids;
		this.grids = new GRID[_size];
		if (oldGrids != null)
		{
			// Keeps the first grids up to the new size; new grids start empty, and grids past the
			// new size are lost.
			Array.Copy(oldGrids, this.grids, (oldGrids.Length < _size) ? oldGrids.Length : _size);
		}
		this.size = _size;
		if (this.bans > _size)
		{
			this.bans = _size;
		}
		this.NotifyStorageChange();
	}

	public void SetBans(int _bans)
	{
		this.bans = Math.Max(0, Math.Min(_bans, this.size));
		this.NotifyStorageChange();
	}

	public void SetEmpty()
	{
		this.previous = 0;
		this.next = 0;
		this.bottom = 0;
		this.top = 0;
		this.previousStorage = null;
		this.nextStorage = null;
		this.bottomStorage = null;
		this.topStorage = null;
		this.bans = 0;
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
		this.searchStart = -1;
		Array.Clear(this.grids, 0, this.grids.Length);
		this.NotifyStorageChange();
	}

	public void Clear()
	{
		// Empties the contents but keeps each grid's filter, along with the links and bans.
		for (int i = 0; i < this.grids.Length; i++)
		{
			this.grids[i].itemId = 0;
			this.grids[i].count = 0;
			this.grids[i].stackSize = 0;
		}
		this.NotifyStorageChange();
	}

	public void SetFilter(int gridIndex, int itemId, int stackSize)
	{
		if (gridIndex < 0 || gridIndex >= this.size)
		{
			return;
		}
		this.grids[gridIndex].filter = itemId;
		this.grids[gridIndex].stackSize = stackSize;
		// A grid holding a different item is emptied when its filter changes.
		if (this.grids[gridIndex].itemId != 0 && this.grids[gridIndex].itemId != itemId)
		{
			this.grids[gridIndex].itemId = 0;
			this.grids[gridIndex].count = 0;
		}
	}

	public void Free()
	{
		this.grids = null;
		this.size = 0;
		this.previousStorage = null;
		this.nextStorage = null;
		this.bottomStorage = null;
		this.topStorage = null;
		// Subscribers to onStorageChange are dropped as well.
		this.onStorageChange = null;
	}

	public void InitConn()
	{
		this.previous = 0;
		this.next = 0;
		// A storage on its own is both the bottom and the top of its stack.
		this.bottom = this.id;
		this.top = this.id;
		this.previousStorage = null;
		this.nextStorage = null;
		this.bottomStorage = this;
		this.topStorage = this;
	}

	public void FindConnRefs(StorageComponent[] pool)
	{
		// An id of 0 means no link; any other id must index pool.
		this.previousStorage = (this.previous > 0) ? pool[this.previous] : null;
		this.nextStorage = (this.next > 0) ? pool[this.next] : null;
		this.bottomStorage = (this.bottom > 0) ? pool[this.bottom] : null;
		this.topStorage = (this.top > 0) ? pool[this.top] : null;
	}

	public void CutNext()
	{
		StorageComponent cut = this.nextStorage;
		// Clearing next first makes the walk up from bottom stop at this storage, which becomes
		// the top of the lower part. The guard caps each walk at 256 storages.
		this.next = 0;
		this.nextStorage = null;
		int guard = 0;
		for (StorageComponent s = (this.bottomStorage != null) ? this.bottomStorage : this; s != null && guard++ < 256; s = s.nextStorage)
		{
			s.top = this.id;
			s.topStorage = this;
		}
		if (cut != null)
		{
			cut.previous = 0;
			cut.previousStorage = null;
			guard = 0;
			for (StorageComponent s = cut; s != null && guard++ < 256; s = s.nextStorage)
			{
				// The cut-off part becomes a stack of its own with cut at the bottom; the tops
				// there are left as they were.
				s.bottom = cut.id;
				s.bottomStorage = cut;
			}
		}
	}

	private int StackSizeOf(int itemId)
	{
		ItemProto itemProto = LDB.items.Select(itemId);
		if (itemProto != null && itemProto.StackSize > 0)
		{
			return itemProto.StackSize;
		}
		// An item with no proto or no stack size stacks to 100.
		return 100;
	}

	public void NotifyStorageChange()
	{
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
		if (this.onStorageChange != null)
		{
			this.onStorageChange();
		}
	}

	public int AddItem(int itemId, int count, bool useBan = false)
	{
		int end = useBan ? (this.size - this.bans) : this.size;
		return this.AddItem(itemId, count, 0, end);
	}

	public int AddItem(int itemId, int count, int startGrid, int gridCount)
	{
		if (itemId <= 0 || count <= 0)
		{
			return 0;
		}
		ItemProto itemProto = LDB.items.Select(itemId);
		// Fuel storage accepts only items with a positive heat value.
		if (this.type == EStorageType.Fuel && (itemProto == null || itemProto.HeatValue <= 0L))
		{
			return 0;
		}
		int end = startGrid + gridCount;
		if (end > this.size)
		{
			end = this.size;
		}
		int stackSize = this.StackSizeOf(itemId);
		int remain = count;
		// Example with stack size 100: the grids hold A:80, empty, A:100, and 50 A are added. This
		// pass tops the first grid up to 100 using 20, the second pass puts 30 in the empty grid,
		// and 50 is returned.
		for (int i = startGrid; i < end && remain > 0; i++)
		{
			// A filtered grid with its own stackSize uses that limit instead of the item's stack
			// size.
			int limit = (this.grids[i].filter != 0 && this.grids[i].stackSize > 0) ? this.grids[i].stackSize : stackSize;
			if (this.grids[i].itemId == itemId && this.grids[i].count < limit)
			{
				int add = limit - this.grids[i].count;
				add = (add < remain) ? add : remain;
				this.grids[i].count += add;
				this.grids[i].stackSize = limit;
				remain -= add;
			}
		}
		for (int i = startGrid; i < end && remain > 0; i++)
		{
			// An empty grid accepts the item if it is unfiltered or filtered to this item.
			if (this.grids[i].itemId == 0 && (this.grids[i].filter == 0 || this.grids[i].filter == itemId))
			{
				int limit = (this.grids[i].filter != 0 && this.grids[i].stackSize > 0) ? this.grids[i].stackSize : stackSize;
				int add = (limit < remain) ? limit : remain;
				this.grids[i].itemId = itemId;
				this.grids[i].count = add;
				this.grids[i].stackSize = limit;
				remain -= add;
			}
		}
		// Listeners are notified only when something was added.
		if (remain < count)
		{
			this.NotifyStorageChange();
		}
		return count - remain;
	}

	public int AddItemStacked(int itemId, int count)
	{
		return this.AddItem(itemId, count, false);
	}

	public void TakeItemFromGrid(int gridIndex, ref int itemId, ref int count)
	{
		if (gridIndex < 0 || gridIndex >= this.size)
		{
			itemId = 0;
			count = 0;
			return;
		}
		// A count of 0 or less, or one at least as large as the grid's count, takes the whole
		// grid; itemId and count come back as what was taken.
		int take = (count > 0 && count < this.grids[gridIndex].count) ? count : this.grids[gridIndex].count;
		itemId = this.grids[gridIndex].itemId;
		count = take;
		this.grids[gridIndex].count -= take;
		if (this.grids[gridIndex].count <= 0)
		{
			this.grids[gridIndex].itemId = 0;
			this.grids[gridIndex].count = 0;
			this.grids[gridIndex].stackSize = 0;
		}
		this.NotifyStorageChange();
	}

	public void TakeTailItems(ref int itemId, ref int count, bool useBan = false)
	{
		int end = useBan ? (this.size - this.bans) : this.size;
		int want = count;
		int taken = 0;
		int takenId = itemId;
		// Scans from the last usable grid backwards; with itemId 0, the first item found decides
		// which item is taken. For example, grids A:30, B:10, A:5 with itemId 0 and count 20 take
		// 5 and then 15 of A, skipping B.
		for (int i = end - 1; i >= 0 && taken < want; i--)
		{
			if (this.grids[i].itemId > 0 && (takenId == 0 || this.grids[i].itemId == takenId))
			{
				takenId = this.grids[i].itemId;
				int take = want - taken;
				take = (take < this.grids[i].count) ? take : this.grids[i].count;
				this.grids[i].count -= take;
				taken += take;
				if (this.grids[i].count <= 0)
				{
					this.grids[i].itemId = 0;
					this.grids[i].count = 0;
					this.grids[i].stackSize = 0;
				}
			}
		}
		// On return, itemId and count say what was taken, or 0 and 0 when nothing was.
		itemId = (taken > 0) ? takenId : 0;
		count = taken;
		if (taken > 0)
		{
			this.NotifyStorageChange();
		}
	}

	public bool TakeTailItems(ref int itemId, ref int count, int[] needs, bool useBan = false)
	{
		// needs must hold at least 6 entries. The first tail grid whose item is among them is
		// taken from with the requested count. A return of true with itemId and count 0 means
		// matching items exist but none is needed; false means none exist.
		int end = useBan ? (this.size - this.bans) : this.size;
		bool hasItem = false;
		for (int i = end - 1; i >= 0; i--)
		{
			int gridItem = this.grids[i].itemId;
			if (gridItem <= 0 || (itemId != 0 && gridItem != itemId))
			{
				continue;
			}
			hasItem = true;
			if (needs[0] == gridItem || needs[1] == gridItem || needs[2] == gridItem || needs[3] == gridItem || needs[4] == gridItem || needs[5] == gridItem)
			{
				int taken = gridItem;
				this.TakeTailItems(ref taken, ref count, useBan);
				itemId = taken;
				return true;
			}
		}
		itemId = 0;
		count = 0;
		return hasItem;
	}

	public int GetItemCount(int itemId)
	{
		int total = 0;
		// Sums every grid, banned ones included.
		for (int i = 0; i < this.size; i++)
		{
			if (this.grids[i].itemId == itemId)
			{
				total += this.grids[i].count;
			}
		}
		return total;
	}

	public void Sort(bool useBan = true)
	{
		int end = useBan ? (this.size - this.bans) : this.size;
		// Usable grids are emptied, and unfiltered ones also lose their stackSize. Their stacks
		// are sorted by item id and added back, which merges partial stacks; if any stack does not
		// fit, the backup copy is restored.
		GRID[] items = new GRID[end];
		GRID[] backup = (GRID[])this.grids.Clone();
		int itemCount = 0;
		for (int i = 0; i < end; i++)
		{
			if (this.grids[i].itemId > 0 && this.grids[i].count > 0)
			{
				items[itemCount++] = this.grids[i];
			}
			this.grids[i].itemId = 0;
			this.grids[i].count = 0;
			if (this.grids[i].filter == 0)
			{
				this.grids[i].stackSize = 0;
			}
		}
		Array.Sort(items, 0, itemCount, System.Collections.Generic.Comparer<GRID>.Create((GRID a, GRID b) => a.itemId.CompareTo(b.itemId)));
		bool placedAll = true;
		for (int i = 0; i < itemCount; i++)
		{
			if (this.AddItem(items[i].itemId, items[i].count, 0, end) < items[i].count)
			{
				placedAll = false;
			}
		}
		if (!placedAll)
		{
			Array.Copy(backup, this.grids, backup.Length);
		}
		this.NotifyStorageChange();
	}

	public void SetSkimSign(SignData[] signPool)
	{
		this.searchStart = -1;
		// The sign shows the first non-empty grid's item with that item's total count, or is
		// cleared for an empty storage.
		for (int i = 0; i < this.size; i++)
		{
			if (this.grids[i].itemId > 0 && this.grids[i].count > 0)
			{
				this.searchStart = i;
				break;
			}
		}
		if (this.searchStart >= 0)
		{
			int itemId = this.grids[this.searchStart].itemId;
			signPool[this.entityId].iconType = 1U;
			signPool[this.entityId].iconId0 = (uint)itemId;
			signPool[this.entityId].count0 = (float)this.GetItemCount(itemId);
		}
		else
		{
			signPool[this.entityId].iconType = 0U;
			signPool[this.entityId].iconId0 = 0U;
			signPool[this.entityId].count0 = 0f;
		}
	}

	public void Export(BinaryWriter w)
	{
		// Writes a leading int 0 that Import reads and discards; links are written only as ids,
		// not as object references.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.previous);
		w.Write(this.next);
		w.Write(this.bottom);
		w.Write(this.top);
		w.Write((int)this.type);
		w.Write(this.size);
		w.Write(this.bans);
		for (int i = 0; i < this.size; i++)
		{
			w.Write(this.grids[i].itemId);
			w.Write(this.grids[i].filter);
			w.Write(this.grids[i].count);
			w.Write(this.grids[i].stackSize);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.previous = r.ReadInt32();
		this.next = r.ReadInt32();
		this.bottom = r.ReadInt32();
		this.top = r.ReadInt32();
		this.type = (EStorageType)r.ReadInt32();
		int newSize = r.ReadInt32();
		this.bans = r.ReadInt32();
		// Grids are reallocated only when the size changes; otherwise they are overwritten in
		// place.
		if (newSize != this.size || this.grids == null)
		{
			this.grids = new GRID[newSize];
			this.size = newSize;
		}
		for (int i = 0; i < newSize; i++)
		{
			this.grids[i].itemId = r.ReadInt32();
			this.grids[i].filter = r.ReadInt32();
			this.grids[i].count = r.ReadInt32();
			this.grids[i].stackSize = r.ReadInt32();
		}
		// Link references are left as they were, since FindConnRefs rebuilds them from the ids,
		// and onStorageChange is not raised.
		this.lastFullItem = -1;
		this.lastEmptyItem = -1;
	}
}
