/*
 * Counts items by id in a dictionary that only holds positive counts, saved as version, entry
 * count, then id-count pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ItemBundle
{
	public int GetCount(int itemId)
	{
		int result;
		return this.items.TryGetValue(itemId, out result) ? result : 0;
	}

	public void Alter(int itemId, int count)
	{
		int num = this.GetCount(itemId) + count;
		// A total of zero or less removes the entry, so 3 altered by -5 deletes it.
		if (num > 0)
		{
			this.items[itemId] = num;
		}
		else
		{
			this.items.Remove(itemId);
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.items.Count);
		foreach (KeyValuePair<int, int> keyValuePair in this.items)
		{
			w.Write(keyValuePair.Key);
			w.Write(keyValuePair.Value);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		// Clears first, so imported entries replace old ones; a repeated id keeps its last count.
		this.items.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int key = r.ReadInt32();
			this.items[key] = r.ReadInt32();
		}
	}

	public Dictionary<int, int> items = new Dictionary<int, int>();
}
