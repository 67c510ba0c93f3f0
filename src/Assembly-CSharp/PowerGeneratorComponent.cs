/*
 * Works out how much energy one generator can give its network each tick, covering wind,
 * photovoltaic, gamma and fuel generators. Each EnergyCap_ method stores its result in
 * capacityCurrentTick. On the gamma path, EnergyCap_Gamma_Req must run first, because it sets the
 * currentStrength that EnergyCap_Gamma reads. Fuel items, a catalyst countdown, warmup and a
 * product counter persist between ticks.
 */
using System;
using System.IO;
using UnityEngine;

public struct PowerGeneratorComponent
{
	public int id;

	public int entityId;

	public int networkId;

	public bool photovoltaic;

	public bool wind;

	public bool gamma;

	public long genEnergyPerTick;

	public long useFuelPerTick;

	public short fuelMask;

	public long fuelEnergy;

	public long fuelHeat;

	public int fuelId;

	public int fuelCount;

	public int curFuelId;

	public int catalystId;

	public int catalystPoint;

	public int productId;

	public float productCount;

	public long productHeat;

	public float warmup;

	public float warmupSpeed;

	public float ionEnhance;

	public float currentStrength;

	public float x;

	public float y;

	public float z;

	public long capacityCurrentTick;

	public long EnergyCap_Wind(float windStrength)
	{
		this.currentStrength = windStrength;
		// E.g. windStrength 0.5 with genEnergyPerTick 1000 gives 500.
		this.capacityCurrentTick = (long)(windStrength * (float)this.genEnergyPerTick);
		return this.capacityCurrentTick;
	}

	public long EnergyCap_PV(float sx, float sy, float sz, float luminosity)
	{
		// The dot product of the stored x, y, z with (sx, sy, sz) is scaled by 2.5, shifted by
		// 0.8572 and clamped, so a dot of about -0.343 or lower gives 0 and about 0.057 or higher
		// gives 1.
		float facing = Mathf.Clamp01((this.x * sx + this.y * sy + this.z * sz) * 2.5f + 0.8572f);
		this.currentStrength = facing * luminosity;
		this.capacityCurrentTick = (long)(this.currentStrength * (float)this.genEnergyPerTick);
		return this.capacityCurrentTick;
	}

	public long EnergyCap_Gamma_Req(float sx, float sy, float sz, float increase, float eta)
	{
		float facing = Mathf.Clamp01((this.x * sx + this.y * sy + this.z * sz + increase * 0.8f) * 5f);
		this.currentStrength = facing;
		float boost = (this.catalystPoint > 0) ? 2f : 1f;
		// The catalyst doubles the figure and warmup adds up to 150%, so the factor ranges from 1
		// to 5.
		long req = (long)(facing * boost * (1f + this.warmup * 1.5f) * (float)this.genEnergyPerTick);
		// The requirement is divided by eta, so a lower eta asks for more input; eta of 0 or less
		// returns 0. This method does not set capacityCurrentTick.
		if (eta <= 0f)
		{
			return 0L;
		}
		return (long)((float)req / eta);
	}

	public long EnergyCap_Gamma(float response)
	{
		float boost = (this.catalystPoint > 0) ? 2f : 1f;
		this.capacityCurrentTick = (long)(this.currentStrength * response * boost * (1f + this.warmup * 1.5f) * (float)this.genEnergyPerTick);
		// With a product item set, the capacity still feeds the product counter in GameTick_Gamma,
		// but nothing is offered to the network.
		if (this.productId > 0)
		{
			return 0L;
		}
		return this.capacityCurrentTick;
	}

	public long EnergyCap_Fuel()
	{
		long need = this.useFuelPerTick;
		// Full output while any fuel item is held or the buffer still covers one tick's
		// useFuelPerTick.
		this.capacityCurrentTick = (this.fuelCount > 0 || this.fuelEnergy >= need) ? this.genEnergyPerTick : 0L;
		return this.capacityCurrentTick;
	}

	public void GenEnergyByFuel(long energy, int[] consumeRegister)
	{
		// Fuel use scales with the energy drawn; e.g. energy 500, useFuelPerTick 200 and
		// genEnergyPerTick 1000 give need 100.
		long need = (this.genEnergyPerTick > 0L) ? (energy * this.useFuelPerTick / this.genEnergyPerTick) : 0L;
		// Burns whole items into the buffer until it covers the need; fuelId is cleared when the
		// last item goes, while curFuelId keeps the one burning.
		while (this.fuelEnergy < need && this.fuelCount > 0)
		{
			this.fuelCount--;
			consumeRegister[this.fuelId]++;
			this.curFuelId = this.fuelId;
			this.fuelEnergy += this.fuelHeat;
			if (this.fuelCount == 0)
			{
				this.fuelId = 0;
			}
		}
		this.fuelEnergy -= need;
		// If items ran out before the need was met, the buffer is clamped to 0 and curFuelId is
		// cleared.
		if (this.fuelEnergy <= 0L)
		{
			this.fuelEnergy = 0L;
			this.curFuelId = 0;
		}
	}

	public void GameTick_Gamma(bool useIon, bool keyFrame, PlanetFactory factory, int[] productRegister, int[] consumeRegister)
	{
		// Each catalyst item lasts 3600 calls, and the next item is taken only when the countdown
		// reaches 0.
		if (this.catalystPoint > 0)
		{
			this.catalystPoint--;
		}
		if (this.catalystPoint == 0 && this.fuelId > 0 && this.fuelCount > 0)
		{
			this.catalystId = this.fuelId;
			this.fuelCount--;
			consumeRegister[this.fuelId]++;
			this.catalystPoint = 3600;
			if (this.fuelCount == 0)
			{
				this.fuelId = 0;
			}
		}
		if (this.capacityCurrentTick > 0L)
		{
			// Warmup climbs or falls by 0.0001 per call, so a full swing between 0 and 1 takes
			// 10000 calls.
			this.warmup += 0.0001f;
			if (this.warmup > 1f)
			{
				this.warmup = 1f;
			}
		}
		else
		{
			this.warmup -= 0.0001f;
			if (this.warmup < 0f)
			{
				this.warmup = 0f;
			}
		}
		if (this.productId > 0 && this.productHeat > 0L)
		{
			// Products accrue as capacity divided by productHeat. They reach the object connected
			// on slot 0 only on key frames, one item per key frame, and the counter is capped at
			// 20.
			this.productCount += (float)this.capacityCurrentTick / (float)this.productHeat;
			if (keyFrame && this.productCount >= 1f)
			{
				bool isOutput;
				int otherObjId;
				int otherSlot;
				factory.ReadObjectConn(this.entityId, 0, out isOutput, out otherObjId, out otherSlot);
				if (isOutput && otherObjId > 0 && factory.InsertInto(otherObjId, 0, this.productId))
				{
					this.productCount -= 1f;
					productRegister[this.productId]++;
				}
			}
			if (this.productCount > 20f)
			{
				this.productCount = 20f;
			}
		}
	}

	private float GammaBoost()
	{
		return ((this.catalystPoint > 0) ? 2f : 1f) * (1f + this.warmup * 1.5f);
	}

	public float EtaCurrent_Gamma(float eff)
	{
		return eff;
	}

	public long MaxOutputCurrent_Gamma()
	{
		return (long)(this.GammaBoost() * (float)this.genEnergyPerTick);
	}

	public long RequiresCurrent_Gamma(float eff)
	{
		return (eff <= 0f) ? 0L : (long)(this.currentStrength * this.GammaBoost() * (float)this.genEnergyPerTick / eff);
	}

	public void ClearFuel()
	{
		this.fuelId = 0;
		this.fuelCount = 0;
	}

	public void SetNewFuel(int itemId, int count)
	{
		ItemProto itemProto = LDB.items.Select(itemId);
		this.fuelId = itemId;
		this.fuelCount = count;
		this.fuelHeat = (itemProto != null) ? itemProto.HeatValue : 0L;
	}

	/// <summary>
	/// A filter of 0 accepts any fuel; returns the item id taken, or 0 when nothing matches.
	/// </summary>
	public int PickFuelFrom(int filter)
	{
		if (this.fuelId > 0 && this.fuelCount > 0 && (filter == 0 || filter == this.fuelId))
		{
			int item = this.fuelId;
			this.fuelCount--;
			if (this.fuelCount == 0)
			{
				this.fuelId = 0;
			}
			return item;
		}
		return 0;
	}

	public void SetEmpty()
	{
		this = default(PowerGeneratorComponent);
	}

	public void Export(BinaryWriter w)
	{
		// warmupSpeed, currentStrength and capacityCurrentTick are not written.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.photovoltaic);
		w.Write(this.wind);
		w.Write(this.gamma);
		w.Write(this.genEnergyPerTick);
		w.Write(this.useFuelPerTick);
		w.Write(this.fuelMask);
		w.Write(this.fuelEnergy);
		w.Write(this.fuelHeat);
		w.Write(this.fuelId);
		w.Write(this.fuelCount);
		w.Write(this.curFuelId);
		w.Write(this.catalystId);
		w.Write(this.catalystPoint);
		w.Write(this.productId);
		w.Write(this.productCount);
		w.Write(this.productHeat);
		w.Write(this.warmup);
		w.Write(this.ionEnhance);
		w.Write(this.x);
		w.Write(this.y);
		w.Write(this.z);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.photovoltaic = r.ReadBoolean();
		this.wind = r.ReadBoolean();
		this.gamma = r.ReadBoolean();
		this.genEnergyPerTick = r.ReadInt64();
		this.useFuelPerTick = r.ReadInt64();
		this.fuelMask = r.ReadInt16();
		this.fuelEnergy = r.ReadInt64();
		this.fuelHeat = r.ReadInt64();
		this.fuelId = r.ReadInt32();
		this.fuelCount = r.ReadInt32();
		this.curFuelId = r.ReadInt32();
		this.catalystId = r.ReadInt32();
		this.catalystPoint = r.ReadInt32();
		this.productId = r.ReadInt32();
		this.productCount = r.ReadSingle();
		this.productHeat = r.ReadInt64();
		this.warmup = r.ReadSingle();
		this.ionEnhance = r.ReadSingle();
		this.x = r.ReadSingle();
		this.y = r.ReadSingle();
		this.z = r.ReadSingle();
	}
}
