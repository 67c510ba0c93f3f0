/*
 * Counts one item's production and consumption over six time scales in ring buffers, using the
 * same period table as PowerStat. count holds 12 rings of 600 slots: rings 0 to 5 for production
 * and 6 to 11 for consumption. total holds the production window sums at 0 to 5 with the all-time
 * sum at 6, and the consumption window sums at 7 to 12 with the all-time sum at 13.
 */
using System;
using System.IO;

public class ProductStat
{
	public static readonly int[] levelPeriods = new int[]
	{
		1,
		6,
		60,
		360,
		3600,
		36000
	};

	public int itemId;

	public int[] count;

	public int[] cursor;

	public int[] total;

	public void Init()
	{
		this.count = new int[7200];
		this.cursor = new int[12];
		this.total = new int[14];
		for (int i = 0; i < 12; i++)
		{
			this.cursor[i] = i * 600;
		}
	}

	public void Free()
	{
		this.itemId = 0;
		this.count = null;
		this.cursor = null;
		this.total = null;
	}

	public void Count(long time, int productCount, int consumeCount)
	{
		for (int i = 0; i < 6; i++)
		{
			this.Add(time, i, i, productCount);
			// Consumption ring i+6 feeds total[i+7], skipping total[6], which holds the production
			// all-time sum.
			this.Add(time, i + 6, i + 7, consumeCount);
		}
		this.total[6] += productCount;
		this.total[13] += consumeCount;
	}

	private void Add(long time, int ring, int totalIndex, int value)
	{
		int start = ring * 600;
		// ring % 6 lets production and consumption rings of the same scale share one period.
		if (time % (long)ProductStat.levelPeriods[ring % 6] == 0L)
		{
			int slot = this.cursor[ring];
			this.total[totalIndex] -= this.count[slot];
			this.count[slot] = 0;
			this.cursor[ring] = (slot + 1 > start + 599) ? start : (slot + 1);
		}
		int newest = (this.cursor[ring] == start) ? (start + 599) : (this.cursor[ring] - 1);
		this.count[newest] += value;
		this.total[totalIndex] += value;
	}

	public void Export(BinaryWriter w)
	{
		w.Write(this.itemId);
		for (int i = 0; i < this.count.Length; i++)
		{
			w.Write(this.count[i]);
		}
		for (int i = 0; i < this.cursor.Length; i++)
		{
			w.Write(this.cursor[i]);
		}
		for (int i = 0; i < this.total.Length; i++)
		{
			w.Write(this.total[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		this.itemId = r.ReadInt32();
		// Arrays are filled in place, so Init must run before Import.
		for (int i = 0; i < this.count.Length; i++)
		{
			this.count[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.cursor.Length; i++)
		{
			this.cursor[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.total.Length; i++)
		{
			this.total[i] = r.ReadInt32();
		}
	}
}
