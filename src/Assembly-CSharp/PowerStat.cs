/*
 * Keeps rolling energy totals over six time scales in one 3600-slot array. Ring i occupies slots
 * i*600 to i*600+599 and advances once every ProductStat.levelPeriods[i] ticks, so total[i] sums
 * about the last 600 periods and total[6] is the all-time sum.
 */
using System;
using System.IO;

public class PowerStat
{
	public long[] energy;

	public int[] cursor;

	public long[] total;

	public void Init()
	{
		this.energy = new long[3600];
		this.cursor = new int[6];
		this.total = new long[7];
		for (int i = 0; i < 6; i++)
		{
			this.cursor[i] = i * 600;
		}
	}

	public void Free()
	{
		this.energy = null;
		this.cursor = null;
		this.total = null;
	}

	public void Count(long time, long value)
	{
		for (int i = 0; i < 6; i++)
		{
			int start = i * 600;
			// On a period boundary, the slot at the cursor (the oldest) is emptied, subtracted
			// from the total, and becomes the newest; e.g. ring 1 rolls every 6 ticks. value then
			// goes into the slot just behind the cursor, wrapping to the ring's last slot.
			if (time % (long)ProductStat.levelPeriods[i] == 0L)
			{
				int slot = this.cursor[i];
				this.total[i] -= this.energy[slot];
				this.energy[slot] = 0L;
				this.cursor[i] = (slot + 1 > start + 599) ? start : (slot + 1);
			}
			int newest = (this.cursor[i] == start) ? (start + 599) : (this.cursor[i] - 1);
			this.energy[newest] += value;
			this.total[i] += value;
		}
		this.total[6] += value;
	}

	public void Export(BinaryWriter w)
	{
		for (int i = 0; i < this.energy.Length; i++)
		{
			w.Write(this.energy[i]);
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
		// Import fills the arrays in place, so Init must run first.
		for (int i = 0; i < this.energy.Length; i++)
		{
			this.energy[i] = r.ReadInt64();
		}
		for (int i = 0; i < this.cursor.Length; i++)
		{
			this.cursor[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.total.Length; i++)
		{
			this.total[i] = r.ReadInt64();
		}
	}
}
