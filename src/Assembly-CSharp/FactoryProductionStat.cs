/*
 * Per-factory production statistics. Components add item and power amounts to per-tick registers,
 * GameTick folds those into running totals and into per-item ProductStat and PowerStat histories,
 * and PrepareTick clears the registers for the next tick. Item ids index arrays of kItemCapacity
 * directly, and productIndices maps an item id to its productPool slot, where 0 means no stat yet.
 */
using System;
using System.IO;

public class FactoryProductionStat
{
	public const int kItemCapacity = 12000;

	public int[] productRegister;

	public int[] consumeRegister;

	public long[] productTotal;

	public long[] consumeTotal;

	public long hashRegister;

	public long hashTotal;

	public long powerGenRegister;

	public long powerConRegister;

	public long powerDisRegister;

	public long powerChaRegister;

	public long energyConsumption;

	public int[] productIndices;

	public ProductStat[] productPool;

	public int productCursor;

	public PowerStat[] powerPool;

	public bool itemChanged;

	public void Init()
	{
		this.productRegister = new int[FactoryProductionStat.kItemCapacity];
		this.consumeRegister = new int[FactoryProductionStat.kItemCapacity];
		this.productTotal = new long[FactoryProductionStat.kItemCapacity];
		this.consumeTotal = new long[FactoryProductionStat.kItemCapacity];
		this.productIndices = new int[FactoryProductionStat.kItemCapacity];
		this.productPool = new ProductStat[64];
		// Slots start at 1, so a productIndices entry of 0 can mean "none".
		this.productCursor = 1;
		// Five power histories in the order GameTick feeds them: generation, consumption,
		// discharge, charge, then hash.
		this.powerPool = new PowerStat[5];
		for (int i = 0; i < this.powerPool.Length; i++)
		{
			this.powerPool[i] = new PowerStat();
			this.powerPool[i].Init();
		}
	}

	public int NewProductStat(int itemId)
	{
		// Doubles the pool when it is full, for example from 64 to 128.
		if (this.productCursor >= this.productPool.Length)
		{
			ProductStat[] oldPool = this.productPool;
			this.productPool = new ProductStat[oldPool.Length * 2];
			Array.Copy(oldPool, this.productPool, oldPool.Length);
		}
		int index = this.productCursor++;
		this.productPool[index] = new ProductStat();
		this.productPool[index].Init();
		this.productPool[index].itemId = itemId;
		// itemId must be below kItemCapacity. A second call for the same item points the index at
		// the new slot.
		this.productIndices[itemId] = index;
		this.itemChanged = true;
		return index;
	}

	public void Free()
	{
		this.productRegister = null;
		this.consumeRegister = null;
		this.productTotal = null;
		this.consumeTotal = null;
		this.productIndices = null;
		this.productPool = null;
		this.productCursor = 0;
		this.powerPool = null;
	}

	public void PrepareTick()
	{
		Array.Clear(this.productRegister, 0, this.productRegister.Length);
		Array.Clear(this.consumeRegister, 0, this.consumeRegister.Length);
		this.hashRegister = 0L;
		this.powerGenRegister = 0L;
		this.powerConRegister = 0L;
		this.powerDisRegister = 0L;
		this.powerChaRegister = 0L;
	}

	public void GameTick(long time)
	{
		for (int i = 0; i < FactoryProductionStat.kItemCapacity; i++)
		{
			this.productTotal[i] += (long)this.productRegister[i];
			this.consumeTotal[i] += (long)this.consumeRegister[i];
			// Creates a stat on the first tick an item is produced or consumed, and the loop below
			// counts it in that same tick.
			if ((this.productRegister[i] != 0 || this.consumeRegister[i] != 0) && this.productIndices[i] == 0)
			{
				this.NewProductStat(i);
			}
		}
		this.hashTotal += this.hashRegister;
		for (int j = 1; j < this.productCursor; j++)
		{
			int itemId = this.productPool[j].itemId;
			this.productPool[j].Count(time, this.productRegister[itemId], this.consumeRegister[itemId]);
		}
		this.powerPool[0].Count(time, this.powerGenRegister);
		this.powerPool[1].Count(time, this.powerConRegister);
		this.powerPool[2].Count(time, this.powerDisRegister);
		this.powerPool[3].Count(time, this.powerChaRegister);
		this.powerPool[4].Count(time, this.hashRegister);
	}

	public void Export(BinaryWriter w)
	{
		// Format version 1 adds the product pool and the power histories after the totals.
		w.Write(1);
		w.Write(FactoryProductionStat.kItemCapacity);
		for (int i = 0; i < FactoryProductionStat.kItemCapacity; i++)
		{
			w.Write(this.productTotal[i]);
			w.Write(this.consumeTotal[i]);
		}
		w.Write(this.hashTotal);
		w.Write(this.energyConsumption);
		w.Write(this.productCursor);
		for (int j = 1; j < this.productCursor; j++)
		{
			this.productPool[j].Export(w);
		}
		for (int k = 0; k < this.powerPool.Length; k++)
		{
			this.powerPool[k].Export(w);
		}
	}

	public void Import(BinaryReader r)
	{
		int version = r.ReadInt32();
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			long product = r.ReadInt64();
			long consume = r.ReadInt64();
			// Entries beyond kItemCapacity are read and dropped; a shorter save leaves higher item
			// ids untouched.
			if (i < FactoryProductionStat.kItemCapacity)
			{
				this.productTotal[i] = product;
				this.consumeTotal[i] = consume;
			}
		}
		this.hashTotal = r.ReadInt64();
		this.energyConsumption = r.ReadInt64();
		// Version 0 saves end here, so the pool and power histories keep their current state.
		if (version >= 1)
		{
			int cursor = r.ReadInt32();
			for (int j = 1; j < cursor; j++)
			{
				ProductStat stat = new ProductStat();
				stat.Init();
				stat.Import(r);
				// Each loaded stat goes through NewProductStat, which rebuilds productIndices and
				// sets itemChanged, and then replaces the fresh stat that call made. On a freshly
				// initialised object the slots follow the saved order.
				this.productPool[this.NewProductStat(stat.itemId)] = stat;
			}
			for (int k = 0; k < this.powerPool.Length; k++)
			{
				this.powerPool[k].Import(r);
			}
		}
	}
}
