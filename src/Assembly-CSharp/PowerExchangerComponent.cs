/*
 * Models a building that charges and discharges pooled energy items. Each tick, InputCap or
 * OutputCap stores this tick's capacity, and InputUpdate or OutputUpdate then spends it, so the
 * Cap call must come first. Charging takes empty items, fills the pool and turns each full pool
 * into a full item; discharging does the reverse and records a negative curEnergyPerTick. state
 * drifts toward targetState, and BeltUpdate moves items only once state reaches +1 or -1.
 */
using System;
using System.IO;

public struct PowerExchangerComponent
{
	public int id;

	public int entityId;

	public int networkId;

	public long energyPerTick;

	public long curPoolEnergy;

	public long poolMaxEnergy;

	public int emptyId;

	public int fullId;

	public int emptyCount;

	public int fullCount;

	public float state;

	public float targetState;

	public long capacityCurrentTick;

	public long curEnergyPerTick;

	public int belt0;

	public int belt1;

	public int belt2;

	public int belt3;

	public bool isOutput0;

	public bool isOutput1;

	public bool isOutput2;

	public bool isOutput3;

	public void SetEmptyCount(int count)
	{
		this.emptyCount = count;
	}

	public void SetFullCount(int count)
	{
		this.fullCount = count;
	}

	public void StateUpdate()
	{
		if (this.state < this.targetState)
		{
			// Moves 0.00557 per call and clamps at the target, so going from 0 to 1 takes 180
			// calls (1 / 0.00557 is about 179.5).
			this.state += 0.00557f;
			if (this.state > this.targetState)
			{
				this.state = this.targetState;
			}
		}
		else if (this.state > this.targetState)
		{
			this.state -= 0.00557f;
			if (this.state < this.targetState)
			{
				this.state = this.targetState;
			}
		}
	}

	public void BeltUpdate(PlanetFactory factory)
	{
		CargoTraffic cargoTraffic = factory.cargoTraffic;
		for (int i = 0; i < 4; i++)
		{
			int belt = (i == 0) ? this.belt0 : ((i == 1) ? this.belt1 : ((i == 2) ? this.belt2 : this.belt3));
			bool isOutput = (i == 0) ? this.isOutput0 : ((i == 1) ? this.isOutput1 : ((i == 2) ? this.isOutput2 : this.isOutput3));
			// A belt id of 0 or less marks an unused slot.
			if (belt <= 0)
			{
				continue;
			}
			// At state +1 the building emits full items and takes in empty ones; at -1 it emits
			// empty items and takes in full ones; in between no items move. Each slot moves at
			// most one item per call.
			if (isOutput)
			{
				if (this.state >= 1f && this.fullCount > 0 && cargoTraffic.TryInsertItemAtHead(belt, this.fullId))
				{
					this.fullCount--;
				}
				else if (this.state <= -1f && this.emptyCount > 0 && cargoTraffic.TryInsertItemAtHead(belt, this.emptyId))
				{
					this.emptyCount--;
				}
			}
			else
			{
				// The limit of 5 applies only to belt pickups; InputUpdate and OutputUpdate can
				// raise counts past it.
				if (this.state >= 1f && this.emptyCount < 5 && cargoTraffic.TryPickItemAtRear(belt, this.emptyId, null) > 0)
				{
					this.emptyCount++;
				}
				else if (this.state <= -1f && this.fullCount < 5 && cargoTraffic.TryPickItemAtRear(belt, this.fullId, null) > 0)
				{
					this.fullCount++;
				}
			}
		}
	}

	public long InputCap()
	{
		// Capacity stays on while a partly filled pool exists, even with no empty items left; the
		// stored value caps InputUpdate.
		this.capacityCurrentTick = (this.emptyCount > 0 || this.curPoolEnergy > 0L) ? this.energyPerTick : 0L;
		return this.capacityCurrentTick;
	}

	public long OutputCap()
	{
		this.capacityCurrentTick = (this.fullCount > 0 || this.curPoolEnergy > 0L) ? this.energyPerTick : 0L;
		return this.capacityCurrentTick;
	}

	public long InputUpdate(long remaining, AnimData[] animPool, int[] productRegister, int[] consumeRegister)
	{
		// energy is the smaller of what the network offers and this tick's capacity.
		long energy = (remaining < this.capacityCurrentTick) ? remaining : this.capacityCurrentTick;
		if (energy <= 0L)
		{
			this.curEnergyPerTick = 0L;
			return 0L;
		}
		// Starting a new pool consumes one empty item.
		if (this.curPoolEnergy == 0L)
		{
			if (this.emptyCount <= 0)
			{
				this.curEnergyPerTick = 0L;
				return 0L;
			}
			this.emptyCount--;
			consumeRegister[this.emptyId]++;
		}
		// Clamps to the pool's free room; e.g. poolMaxEnergy 100, curPoolEnergy 90 and energy 20
		// give 10, the pool reaches 100, a full item is produced and the pool resets to 0.
		if (energy > this.poolMaxEnergy - this.curPoolEnergy)
		{
			energy = this.poolMaxEnergy - this.curPoolEnergy;
		}
		this.curPoolEnergy += energy;
		if (this.curPoolEnergy >= this.poolMaxEnergy)
		{
			this.fullCount++;
			productRegister[this.fullId]++;
			this.curPoolEnergy = 0L;
		}
		this.curEnergyPerTick = energy;
		animPool[this.entityId].state = 1U;
		return energy;
	}

	public long OutputUpdate(long remaining, AnimData[] animPool, int[] productRegister, int[] consumeRegister)
	{
		long energy = (remaining < this.capacityCurrentTick) ? remaining : this.capacityCurrentTick;
		if (energy <= 0L)
		{
			this.curEnergyPerTick = 0L;
			return 0L;
		}
		// An empty pool is refilled to poolMaxEnergy by consuming one full item.
		if (this.curPoolEnergy <= 0L)
		{
			if (this.fullCount <= 0)
			{
				this.curEnergyPerTick = 0L;
				return 0L;
			}
			this.fullCount--;
			consumeRegister[this.fullId]++;
			this.curPoolEnergy = this.poolMaxEnergy;
		}
		if (energy > this.curPoolEnergy)
		{
			energy = this.curPoolEnergy;
		}
		this.curPoolEnergy -= energy;
		if (this.curPoolEnergy <= 0L)
		{
			this.curPoolEnergy = 0L;
			this.emptyCount++;
			productRegister[this.emptyId]++;
		}
		// Negative to mark discharge; the return value stays positive.
		this.curEnergyPerTick = -energy;
		animPool[this.entityId].state = 2U;
		return energy;
	}

	/// <summary>
	/// Slots other than 0 to 3 are ignored.
	/// </summary>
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
		else if (slot == 3)
		{
			this.belt3 = beltId;
			this.isOutput3 = isOutput;
		}
	}

	public void SetEmpty()
	{
		this = default(PowerExchangerComponent);
	}

	public void Export(BinaryWriter w)
	{
		// Zero is a version marker; capacityCurrentTick and curEnergyPerTick are not saved and are
		// set again by the next Cap and Update calls.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.energyPerTick);
		w.Write(this.curPoolEnergy);
		w.Write(this.poolMaxEnergy);
		w.Write(this.emptyId);
		w.Write(this.fullId);
		w.Write(this.emptyCount);
		w.Write(this.fullCount);
		w.Write(this.state);
		w.Write(this.targetState);
		w.Write(this.belt0);
		w.Write(this.belt1);
		w.Write(this.belt2);
		w.Write(this.belt3);
		w.Write(this.isOutput0);
		w.Write(this.isOutput1);
		w.Write(this.isOutput2);
		w.Write(this.isOutput3);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.energyPerTick = r.ReadInt64();
		this.curPoolEnergy = r.ReadInt64();
		this.poolMaxEnergy = r.ReadInt64();
		this.emptyId = r.ReadInt32();
		this.fullId = r.ReadInt32();
		this.emptyCount = r.ReadInt32();
		this.fullCount = r.ReadInt32();
		this.state = r.ReadSingle();
		this.targetState = r.ReadSingle();
		this.belt0 = r.ReadInt32();
		this.belt1 = r.ReadInt32();
		this.belt2 = r.ReadInt32();
		this.belt3 = r.ReadInt32();
		this.isOutput0 = r.ReadBoolean();
		this.isOutput1 = r.ReadBoolean();
		this.isOutput2 = r.ReadBoolean();
		this.isOutput3 = r.ReadBoolean();
	}
}
