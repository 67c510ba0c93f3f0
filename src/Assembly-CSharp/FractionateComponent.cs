/*
 * Turns each input item into its product with a fixed chance, and is fed and emptied through up to
 * three belt slots. Each InternalUpdate call first moves items: an output slot inserts a product,
 * or else a failed input, at the belt head, and an input slot picks from the belt rear. When no
 * recipe is set, the input slot takes a fractionate recipe from the first item it sees. The call
 * then adds progress scaled by power, and for each 10000 of it rolls the seed to send one input
 * either to the product buffer or to the return buffer. The recipe is dropped once every buffer is
 * empty.
 */
using System;
using System.IO;

public struct FractionateComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public int belt0;

	public int belt1;

	public int belt2;

	public bool isOutput0;

	public bool isOutput1;

	public bool isOutput2;

	public bool isWorking;

	public bool isRand;

	public bool fractionateSuccess;

	public bool nextMarquee;

	public float produceProb;

	public int need;

	public int product;

	public int needCurrCount;

	public int needMaxCount;

	public int productCurrCount;

	public int productMaxCount;

	/// <summary>
	/// Inputs whose roll failed; they leave as the input item itself, and isWorking stops once this
	/// reaches oriProductMaxCount.
	/// </summary>
	public int oriProductCurrCount;

	public int oriProductMaxCount;

	public int progress;

	public uint seed;

	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		// Uses isWorking as InternalUpdate last set it, so the power demand follows the previous
		// update's state.
		pcPool[this.pcId].SetRequiredEnergy(this.isWorking);
	}

	private bool SetRecipeFor(int itemId)
	{
		RecipeProto[] recipes = LDB.recipes.dataArray;
		for (int i = 0; i < recipes.Length; i++)
		{
			// Takes the first fractionate recipe in table order whose first input is this item;
			// returning false leaves need unchanged.
			if (recipes[i] != null && recipes[i].Type == ERecipeType.Fractionate && recipes[i].Items.Length > 0 && recipes[i].Items[0] == itemId)
			{
				this.need = itemId;
				this.product = recipes[i].Results[0];
				// Chance per input item; for example, ResultCounts 1 over ItemCounts 100 gives
				// 0.01.
				this.produceProb = (float)recipes[i].ResultCounts[0] / (float)recipes[i].ItemCounts[0];
				return true;
			}
		}
		return false;
	}

	public uint InternalUpdate(PlanetFactory factory, float power, SignData[] signPool, int[] productRegister, int[] consumeRegister)
	{
		CargoTraffic cargoTraffic = factory.cargoTraffic;
		for (int i = 0; i < 3; i++)
		{
			int belt = (i == 0) ? this.belt0 : ((i == 1) ? this.belt1 : this.belt2);
			bool isOutput = (i == 0) ? this.isOutput0 : ((i == 1) ? this.isOutput1 : this.isOutput2);
			if (belt <= 0)
			{
				continue;
			}
			if (isOutput)
			{
				// Each output slot places at most one item per call, and the product takes
				// precedence over a returned input.
				if (this.productCurrCount > 0 && cargoTraffic.TryInsertItemAtHead(belt, this.product))
				{
					this.productCurrCount--;
				}
				else if (this.oriProductCurrCount > 0 && cargoTraffic.TryInsertItemAtHead(belt, this.need))
				{
					this.oriProductCurrCount--;
				}
			}
			else if (this.needCurrCount < this.needMaxCount)
			{
				// With no recipe set, the item at the belt rear picks one; an item that no
				// fractionate recipe takes leaves this slot idle for this call.
				if (this.need == 0)
				{
					int rearItem = cargoTraffic.GetItemIdAtRear(belt);
					if (rearItem <= 0 || !this.SetRecipeFor(rearItem))
					{
						continue;
					}
				}
				if (cargoTraffic.TryPickItemAtRear(belt, this.need, null) > 0)
				{
					this.needCurrCount++;
				}
			}
		}
		// Clearing the recipe only when nothing is held lets the next input item choose a new
		// recipe without mixing items.
		if (this.need != 0 && this.needCurrCount == 0 && this.productCurrCount == 0 && this.oriProductCurrCount == 0)
		{
			this.need = 0;
			this.product = 0;
		}
		signPool[this.entityId].iconId0 = (uint)this.need;
		signPool[this.entityId].iconType = (uint)((this.need > 0) ? 1 : 0);
		this.isWorking = power >= 0.1f && this.needCurrCount > 0 && this.productCurrCount < this.productMaxCount && this.oriProductCurrCount < this.oriProductMaxCount;
		if (!this.isWorking)
		{
			return 0U;
		}
		// Power 1 adds 10000, which is one item per call; power 0.5 needs two calls per item;
		// above 1 the loop can process several items while inputs last.
		this.progress += (int)(power * 10000f);
		this.nextMarquee = false;
		while (this.progress >= 10000 && this.needCurrCount > 0)
		{
			this.nextMarquee = true;
			this.progress -= 10000;
			this.needCurrCount--;
			// Multiplies by 48271 modulo 2147483647, which keeps seed in 0..2147483646; a seed of
			// 0 stays 0.
			this.seed = (uint)((ulong)this.seed * 48271UL % 2147483647UL);
			this.fractionateSuccess = (double)this.seed / 2147483646.0 < (double)this.produceProb;
			if (this.fractionateSuccess)
			{
				this.productCurrCount++;
				productRegister[this.product]++;
				// Production and consumption are counted only on a successful roll; a failed input
				// stays the same item.
				consumeRegister[this.need]++;
			}
			else
			{
				this.oriProductCurrCount++;
			}
		}
		return 1U;
	}

	public void AlterBelt(int slot, int beltId, bool isOutput)
	{
		if (slot == 0)
		{
			this.belt0 = beltId;
			this.isOutput0 = isOutput;
		}
		else if (slot == 1)
		{
			this.belt1 = beltId;
			this.isOutput1 = isOutput;
		}
		else if (slot == 2)
		{
			this.belt2 = beltId;
			this.isOutput2 = isOutput;
		}
	}

	public void SetEmpty()
	{
		this = default(FractionateComponent);
	}

	public void Export(BinaryWriter w)
	{
		// Writes a leading int 0 that Import reads and discards. The field order must match
		// Import, and nextMarquee is not saved.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.belt0);
		w.Write(this.belt1);
		w.Write(this.belt2);
		w.Write(this.isOutput0);
		w.Write(this.isOutput1);
		w.Write(this.isOutput2);
		w.Write(this.isWorking);
		w.Write(this.isRand);
		w.Write(this.fractionateSuccess);
		w.Write(this.produceProb);
		w.Write(this.need);
		w.Write(this.product);
		w.Write(this.needCurrCount);
		w.Write(this.needMaxCount);
		w.Write(this.productCurrCount);
		w.Write(this.productMaxCount);
		w.Write(this.oriProductCurrCount);
		w.Write(this.oriProductMaxCount);
		w.Write(this.progress);
		w.Write(this.seed);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.belt0 = r.ReadInt32();
		this.belt1 = r.ReadInt32();
		this.belt2 = r.ReadInt32();
		this.isOutput0 = r.ReadBoolean();
		this.isOutput1 = r.ReadBoolean();
		this.isOutput2 = r.ReadBoolean();
		this.isWorking = r.ReadBoolean();
		this.isRand = r.ReadBoolean();
		this.fractionateSuccess = r.ReadBoolean();
		this.produceProb = r.ReadSingle();
		this.need = r.ReadInt32();
		this.product = r.ReadInt32();
		this.needCurrCount = r.ReadInt32();
		this.needMaxCount = r.ReadInt32();
		this.productCurrCount = r.ReadInt32();
		this.productMaxCount = r.ReadInt32();
		this.oriProductCurrCount = r.ReadInt32();
		this.oriProductMaxCount = r.ReadInt32();
		this.progress = r.ReadInt32();
		this.seed = r.ReadUInt32();
	}
}
