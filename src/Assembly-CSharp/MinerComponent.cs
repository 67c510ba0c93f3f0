/*
 * Holds the state of one miner, either a water pump drawing the planet's water item or a vein
 * miner cycling through its veins. InternalUpdate builds up time by power and speed. Each time it
 * passes period it makes one item into a 50-item buffer, may deplete the vein, and then pushes one
 * buffered item into insertTarget. SetPCState requests power from the working flag that the update
 * leaves, and Export and Import save the vein list and counters.
 */
using System;
using System.IO;

public struct MinerComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public EMinerType type;

	public int speed;

	public int period;

	public int time;

	/// <summary>
	/// State of a Lehmer generator (multiplier 48271, modulus 2^31 - 1) that decides when mining
	/// depletes a vein.
	/// </summary>
	public uint seed;

	public int[] veins;

	public int veinCount;

	public int currentVeinIndex;

	public int minimumVeinAmount;

	public int productId;

	public int productCount;

	public int insertTarget;

	public bool working;

	public EWorkState workstate;

	public void InitVeinArray(int count)
	{
		this.veins = new int[count];
		this.veinCount = count;
		this.currentVeinIndex = 0;
	}

	public void ArrageVeinArray()
	{
		// Moves the nonzero vein ids to the front in order, zeroes the rest and sets veinCount.
		// The round-robin index restarts if it falls past the end. Example: [5, 0, 7] becomes [5,
		// 7, 0] with veinCount 2.
		if (this.veins == null)
		{
			this.veinCount = 0;
			return;
		}
		int count = 0;
		for (int i = 0; i < this.veins.Length; i++)
		{
			if (this.veins[i] > 0)
			{
				this.veins[count++] = this.veins[i];
			}
		}
		for (int i = count; i < this.veins.Length; i++)
		{
			this.veins[i] = 0;
		}
		this.veinCount = count;
		if (this.currentVeinIndex >= count)
		{
			this.currentVeinIndex = 0;
		}
	}

	public void GetMinimumVeinAmount(PlanetFactory factory, VeinData[] veinPool)
	{
		int min = 0;
		for (int i = 0; i < this.veinCount; i++)
		{
			int amount = veinPool[this.veins[i]].amount;
			if (i == 0 || amount < min)
			{
				min = amount;
			}
		}
		// A water pump never runs dry and reports int.MaxValue, while a vein miner with no veins
		// reports 0.
		this.minimumVeinAmount = (this.type == EMinerType.Water) ? int.MaxValue : min;
	}

	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		pcPool[this.pcId].SetRequiredEnergy(this.working);
	}

	public uint InternalUpdate(PlanetFactory factory, VeinData[] veinPool, float power, float miningRate, float miningSpeed, int[] productRegister)
	{
		this.working = false;
		if (power < 0.1f)
		{
			return 0U;
		}
		if (this.type == EMinerType.Water)
		{
			this.productId = factory.planet.waterItemId;
		}
		else if (this.veinCount == 0)
		{
			this.workstate = EWorkState.Idle;
			return 0U;
		}
		uint state = 0U;
		// Mining pauses while 50 items wait, and a water pump on a planet whose water id is 0 does
		// not run.
		if (this.productCount < 50 && (this.type == EMinerType.Water ? this.productId > 0 : true))
		{
			// Vein miners scale with their vein count. Example: power 1, speed 100, miningSpeed 1
			// and three veins add 300 a tick, which gives one item per 20 ticks with period 6000.
			int rate = (this.type == EMinerType.Vein) ? this.veinCount : 1;
			this.time += (int)(power * (float)this.speed * miningSpeed * (float)rate);
			this.working = true;
			state = 1U;
		}
		this.workstate = this.working ? EWorkState.Running : ((this.productCount >= 50) ? EWorkState.Full : EWorkState.Idle);
		if (this.time >= this.period)
		{
			if (this.type == EMinerType.Water)
			{
				this.productCount++;
				productRegister[this.productId]++;
			}
			else
			{
				if (this.currentVeinIndex >= this.veinCount)
				{
					this.currentVeinIndex = 0;
				}
				int veinId = this.veins[this.currentVeinIndex];
				// A slot whose vein no longer matches its id, or is empty, yields nothing but
				// still advances the index.
				if (veinPool[veinId].id == veinId && veinPool[veinId].amount > 0)
				{
					this.productId = veinPool[veinId].productId;
					this.productCount++;
					productRegister[this.productId]++;
					this.seed = (uint)((ulong)this.seed * 48271UL % 2147483647UL);
					// seed divided by 2^31 - 2 falls in (0, 1], and an item depletes the vein only
					// when that value is below miningRate. A rate of 0.5 therefore costs about one
					// unit per two items.
					if ((double)this.seed / 2147483646.0 < (double)miningRate)
					{
						veinPool[veinId].amount--;
						factory.planet.veinAmounts[(int)veinPool[veinId].type]--;
						if (veinPool[veinId].amount <= 0)
						{
							// An emptied vein is removed from the factory and compacted out of
							// this miner's list.
							factory.RemoveVeinWithComponents(veinId);
							this.veins[this.currentVeinIndex] = 0;
							this.ArrageVeinArray();
						}
					}
				}
				this.currentVeinIndex++;
				if (this.currentVeinIndex >= this.veinCount)
				{
					this.currentVeinIndex = 0;
				}
				this.GetMinimumVeinAmount(factory, veinPool);
			}
			// Subtracting period keeps the overshoot, and at most one item is made per call.
			this.time -= this.period;
		}
		// At most one item per tick goes to insertTarget, and the count drops only when InsertInto
		// accepts it.
		if (this.productCount > 0 && this.insertTarget > 0 && this.productId > 0 && factory.InsertInto(this.insertTarget, 0, this.productId))
		{
			this.productCount--;
		}
		return state;
	}

	public void SetEmpty()
	{
		this = default(MinerComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write((int)this.type);
		w.Write(this.speed);
		w.Write(this.period);
		w.Write(this.time);
		w.Write(this.seed);
		w.Write(this.veinCount);
		// Only the first veinCount ids are written, and Import sizes veins to that count. working
		// and workstate are not saved.
		for (int i = 0; i < this.veinCount; i++)
		{
			w.Write(this.veins[i]);
		}
		w.Write(this.currentVeinIndex);
		w.Write(this.minimumVeinAmount);
		w.Write(this.productId);
		w.Write(this.productCount);
		w.Write(this.insertTarget);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.type = (EMinerType)r.ReadInt32();
		this.speed = r.ReadInt32();
		this.period = r.ReadInt32();
		this.time = r.ReadInt32();
		this.seed = r.ReadUInt32();
		this.veinCount = r.ReadInt32();
		this.veins = new int[this.veinCount];
		for (int i = 0; i < this.veinCount; i++)
		{
			this.veins[i] = r.ReadInt32();
		}
		this.currentVeinIndex = r.ReadInt32();
		this.minimumVeinAmount = r.ReadInt32();
		this.productId = r.ReadInt32();
		this.productCount = r.ReadInt32();
		this.insertTarget = r.ReadInt32();
	}
}
