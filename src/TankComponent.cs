/*
 * Holds one fluid tank slot of factoryStorage.tankPool and moves fluid for it. Tanks form a
 * vertical chain through lastTankId and nextTankId, indices into that pool where 0 or below means
 * no neighbor. GameTick runs only on the bottom tank, trading single units with up to four belts,
 * and once that tank is full it forwards belt fluid up the chain to the first tank with room.
 * TickOutput moves up to 2 units per call down into the lastTankId tank. outputSwitch and
 * inputSwitch gate both paths, and Export and Import must keep the same field order.
 */
using System.IO;
using UnityEngine;

// Token: 0x02000133 RID: 307
public struct TankComponent
{
	// Token: 0x04000AB7 RID: 2743
	public const int FLOW_VELOCITY = 2;

	// Token: 0x04000AB8 RID: 2744
	public int id;

	// Token: 0x04000AB9 RID: 2745
	public int entityId;

	// Token: 0x04000ABA RID: 2746
	public int lastTankId;

	// Token: 0x04000ABB RID: 2747
	public int nextTankId;

	// Token: 0x04000ABC RID: 2748
	public int belt0;

	// Token: 0x04000ABD RID: 2749
	public int belt1;

	// Token: 0x04000ABE RID: 2750
	public int belt2;

	// Token: 0x04000ABF RID: 2751
	public int belt3;

	// Token: 0x04000AC0 RID: 2752
	public bool isOutput0;

	// Token: 0x04000AC1 RID: 2753
	public bool isOutput1;

	// Token: 0x04000AC2 RID: 2754
	public bool isOutput2;

	// Token: 0x04000AC3 RID: 2755
	public bool isOutput3;

	// Token: 0x04000AC4 RID: 2756
	public int fluidStorageCount;

	// Token: 0x04000AC5 RID: 2757
	public int currentCount;

	// Token: 0x04000AC6 RID: 2758
	public int fluidId;

	// Token: 0x04000AC7 RID: 2759
	public bool outputSwitch;

	// Token: 0x04000AC8 RID: 2760
	public bool inputSwitch;

	// Token: 0x04000AC9 RID: 2761
	public bool isBottom;

	// Token: 0x06001436 RID: 5174 RVA: 0x00122DAC File Offset: 0x00120FAC
	public void SetEmpty()
	{
		// Zeroing id and both links leaves the slot unused and unlinked; fluidId 0 means no fluid
		// type, which the fill code replaces with the first fluid it receives.
		this.id = 0;
		this.entityId = 0;
		this.lastTankId = 0;
		this.nextTankId = 0;
		this.belt0 = 0;
		this.belt1 = 0;
		this.belt2 = 0;
		this.belt3 = 0;
		this.isOutput0 = false;
		this.isOutput1 = false;
		this.isOutput2 = false;
		this.isOutput3 = false;
		this.fluidStorageCount = 0;
		this.currentCount = 0;
		this.fluidId = 0;
		this.outputSwitch = false;
		this.inputSwitch = false;
		this.isBottom = false;
	}

	// Token: 0x06001437 RID: 5175 RVA: 0x00122E38 File Offset: 0x00121038
	public void Export(BinaryWriter w)
	{
		// A leading int 0 comes before the fields and Import reads and discards it. Ints take 4
		// bytes and bools 1, so a record is 55 bytes: 4 + 8×4 + 4 + 3×4 + 3.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.lastTankId);
		w.Write(this.nextTankId);
		w.Write(this.belt0);
		w.Write(this.belt1);
		w.Write(this.belt2);
		w.Write(this.belt3);
		w.Write(this.isOutput0);
		w.Write(this.isOutput1);
		w.Write(this.isOutput2);
		w.Write(this.isOutput3);
		w.Write(this.fluidStorageCount);
		w.Write(this.currentCount);
		w.Write(this.fluidId);
		w.Write(this.outputSwitch);
		w.Write(this.inputSwitch);
		w.Write(this.isBottom);
	}

	// Token: 0x06001438 RID: 5176 RVA: 0x00122F10 File Offset: 0x00121110
	public void Import(BinaryReader r)
	{
		// Reads must follow Export's order exactly, or every later field shifts.
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.lastTankId = r.ReadInt32();
		this.nextTankId = r.ReadInt32();
		this.belt0 = r.ReadInt32();
		this.belt1 = r.ReadInt32();
		this.belt2 = r.ReadInt32();
		this.belt3 = r.ReadInt32();
		this.isOutput0 = r.ReadBoolean();
		this.isOutput1 = r.ReadBoolean();
		this.isOutput2 = r.ReadBoolean();
		this.isOutput3 = r.ReadBoolean();
		this.fluidStorageCount = r.ReadInt32();
		this.currentCount = r.ReadInt32();
		this.fluidId = r.ReadInt32();
		this.outputSwitch = r.ReadBoolean();
		this.inputSwitch = r.ReadBoolean();
		this.isBottom = r.ReadBoolean();
	}

	// Token: 0x06001439 RID: 5177 RVA: 0x00122FE0 File Offset: 0x001211E0
	public void TickOutput(PlanetFactory factory)
	{
		// Flow goes only down, toward lastTankId, and only while this tank's output is open.
		if (this.lastTankId <= 0 || !this.outputSwitch)
		{
			return;
		}
		FactoryStorage factoryStorage = factory.factoryStorage;
		// tankComponent is a struct copy used only for checks; each change to the lower tank is
		// written through factoryStorage.tankPool[lastTankId] so it reaches the stored entry.
		TankComponent tankComponent = factoryStorage.tankPool[this.lastTankId];
		// The lower tank must accept input and either have no fluid type or hold the same fluid.
		if (!tankComponent.inputSwitch || (tankComponent.fluidId > 0 && tankComponent.fluidId != this.fluidId))
		{
			return;
		}
		// First case, at least 2 units of room below: with capacity 10 and 8 stored, this tank
		// sends 2 if it has them, leaving the lower one at 10.
		if (tankComponent.currentCount <= tankComponent.fluidStorageCount - 2)
		{
			if (this.currentCount >= 2)
			{
				if (tankComponent.fluidId == 0)
				{
					factoryStorage.tankPool[this.lastTankId].fluidId = this.fluidId;
				}
				this.currentCount -= 2;
				factoryStorage.tankPool[this.lastTankId].currentCount += 2;
				return;
			}
			// An empty tank sends nothing.
			if (this.currentCount <= 0)
			{
				return;
			}
			// Between 0 and 2 means exactly 1 unit: it is sent, this tank drops to 0 and loses its
			// fluid type so it can later take another fluid.
			if (this.currentCount < 2)
			{
				if (tankComponent.fluidId == 0)
				{
					factoryStorage.tankPool[this.lastTankId].fluidId = this.fluidId;
				}
				int num = this.currentCount;
				this.currentCount = 0;
				if (this.fluidId != 0)
				{
					this.fluidId = 0;
				}
				factoryStorage.tankPool[this.lastTankId].currentCount += num;
				return;
			}
		}
		else if (tankComponent.currentCount < tankComponent.fluidStorageCount && tankComponent.currentCount > tankComponent.fluidStorageCount - 2)
		{
			// Second case, room of exactly 1 below: with capacity 10 and 9 stored, num2 is 1, so a
			// tank holding 5 sends 1, keeps 4 and fills the lower one to 10.
			int fluidStorageCount = tankComponent.fluidStorageCount;
			int currentCount = tankComponent.currentCount;
			int num2 = fluidStorageCount - currentCount;
			if (this.currentCount >= num2)
			{
				if (tankComponent.fluidId == 0)
				{
					factoryStorage.tankPool[this.lastTankId].fluidId = this.fluidId;
				}
				this.currentCount -= num2;
				factoryStorage.tankPool[this.lastTankId].currentCount = fluidStorageCount;
				return;
			}
			if (this.currentCount <= 0)
			{
				return;
			}
			// A tank holding less than the room empties into the lower one and clears its fluid
			// type, as in the first case.
			if (this.currentCount < num2)
			{
				if (tankComponent.fluidId == 0)
				{
					factoryStorage.tankPool[this.lastTankId].fluidId = this.fluidId;
				}
				int num3 = this.currentCount;
				this.currentCount = 0;
				if (this.fluidId != 0)
				{
					this.fluidId = 0;
				}
				factoryStorage.tankPool[this.lastTankId].currentCount += num3;
			}
		}
	}

	// Token: 0x0600143A RID: 5178 RVA: 0x00123280 File Offset: 0x00121480
	public void GameTick(PlanetFactory factory)
	{
		// Only the bottom tank talks to belts; upper tanks change through TickOutput and the
		// forwarding below.
		if (!this.isBottom)
		{
			return;
		}
		CargoTraffic cargoTraffic = factory.cargoTraffic;
		FactoryStorage factoryStorage = factory.factoryStorage;
		// Slot 0 acts only when a belt is attached; slots 1 to 3 repeat the same steps with their
		// own belt and isOutput flag.
		if (this.belt0 > 0)
		{
			if (this.isOutput0 && this.outputSwitch)
			{
				// Output sends one unit per tick onto the belt head, and the count drops only if
				// the insert succeeded.
				if (this.fluidId > 0 && this.currentCount <= this.fluidStorageCount && this.currentCount > 0 && cargoTraffic.TryInsertItemAtHead(this.belt0, this.fluidId))
				{
					this.currentCount--;
				}
			}
			else if (!this.isOutput0 && this.inputSwitch)
			{
				// Input: a tank with a fluid type takes one matching unit from the belt rear while
				// it has room.
				if (this.fluidId > 0 && this.currentCount < this.fluidStorageCount && cargoTraffic.TryPickItemAtRear(this.belt0, this.fluidId, null) > 0)
				{
					this.currentCount++;
				}
				// A tank without a fluid type takes any item in ItemProto.fluids, adopts the
				// returned id and starts at count 1. The earlier pick needs fluidId above 0, so at
				// most one of the two picks runs.
				if (this.fluidId == 0)
				{
					int num = cargoTraffic.TryPickItemAtRear(this.belt0, 0, ItemProto.fluids);
					if (num > 0)
					{
						this.fluidId = num;
						this.currentCount++;
					}
				}
				// When this tank is full and the belt rear holds its fluid, the unit is forwarded
				// up the chain instead of waiting on the belt.
				if (this.currentCount >= this.fluidStorageCount && cargoTraffic.GetItemIdAtRear(this.belt0) == this.fluidId && this.nextTankId > 0)
				{
					// Both locals are copies. The walk climbs nextTankId links while tanks are
					// full: a full tank with input closed sends the target back to the tank below
					// it, and reaching the top still full sets the copy's id to this.id to mark
					// that no tank has room, leaving the pool unchanged.
					TankComponent tankComponent = factoryStorage.tankPool[this.nextTankId];
					TankComponent tankComponent2 = tankComponent;
					while (tankComponent.currentCount >= tankComponent.fluidStorageCount)
					{
						if (!tankComponent.inputSwitch)
						{
							tankComponent2 = factoryStorage.tankPool[tankComponent2.lastTankId];
							break;
						}
						if (tankComponent.nextTankId <= 0)
						{
							tankComponent2.id = this.id;
							break;
						}
						tankComponent = factoryStorage.tankPool[tankComponent.nextTankId];
						tankComponent2 = tankComponent;
					}
					// A target whose input is closed is swapped for the tank beneath it.
					if (!tankComponent2.inputSwitch)
					{
						tankComponent2 = factoryStorage.tankPool[tankComponent2.lastTankId];
					}
					bool flag = true;
					// The transfer is refused when the no-room mark is set, when the target is
					// full, or when the tank below the target has its output closed.
					TankComponent tankComponent3 = factoryStorage.tankPool[tankComponent2.lastTankId];
					if (tankComponent2.id == this.id || tankComponent2.currentCount >= tankComponent2.fluidStorageCount || !tankComponent3.outputSwitch)
					{
						flag = false;
					}
					if (flag && cargoTraffic.TryPickItemAtRear(this.belt0, this.fluidId, null) > 0)
					{
						// The unit is written into the pool entry found by id, and an empty target
						// takes this tank's fluid type.
						if (factoryStorage.tankPool[tankComponent2.id].currentCount == 0)
						{
							factoryStorage.tankPool[tankComponent2.id].fluidId = this.fluidId;
						}
						factoryStorage.tankPool[tankComponent2.id].currentCount++;
					}
				}
			}
		}
		// Slot 1 repeats the slot 0 steps with belt1 and isOutput1.
		if (this.belt1 > 0)
		{
			if (this.isOutput1 && this.outputSwitch)
			{
				if (this.fluidId > 0 && this.currentCount <= this.fluidStorageCount && this.currentCount > 0 && cargoTraffic.TryInsertItemAtHead(this.belt1, this.fluidId))
				{
					this.currentCount--;
				}
			}
			else if (!this.isOutput1 && this.inputSwitch)
			{
				if (this.fluidId > 0 && this.currentCount < this.fluidStorageCount && cargoTraffic.TryPickItemAtRear(this.belt1, this.fluidId, null) > 0)
				{
					this.currentCount++;
				}
				if (this.fluidId == 0)
				{
					int num2 = cargoTraffic.TryPickItemAtRear(this.belt1, 0, ItemProto.fluids);
					if (num2 > 0)
					{
						this.fluidId = num2;
						this.currentCount++;
					}
				}
				if (this.currentCount >= this.fluidStorageCount && cargoTraffic.GetItemIdAtRear(this.belt1) == this.fluidId && this.nextTankId > 0)
				{
					TankComponent tankComponent4 = factoryStorage.tankPool[this.nextTankId];
					TankComponent tankComponent5 = tankComponent4;
					while (tankComponent4.currentCount >= tankComponent4.fluidStorageCount)
					{
						if (!tankComponent4.inputSwitch)
						{
							tankComponent5 = factoryStorage.tankPool[tankComponent5.lastTankId];
							break;
						}
						if (tankComponent4.nextTankId <= 0)
						{
							tankComponent5.id = this.id;
							break;
						}
						tankComponent4 = factoryStorage.tankPool[tankComponent4.nextTankId];
						tankComponent5 = tankComponent4;
					}
					if (!tankComponent5.inputSwitch)
					{
						tankComponent5 = factoryStorage.tankPool[tankComponent5.lastTankId];
					}
					bool flag2 = true;
					TankComponent tankComponent6 = factoryStorage.tankPool[tankComponent5.lastTankId];
					if (tankComponent5.id == this.id || tankComponent5.currentCount >= tankComponent5.fluidStorageCount || !tankComponent6.outputSwitch)
					{
						flag2 = false;
					}
					if (flag2 && cargoTraffic.TryPickItemAtRear(this.belt1, this.fluidId, null) > 0)
					{
						if (factoryStorage.tankPool[tankComponent5.id].currentCount == 0)
						{
							factoryStorage.tankPool[tankComponent5.id].fluidId = this.fluidId;
						}
						factoryStorage.tankPool[tankComponent5.id].currentCount++;
					}
				}
			}
		}
		// Slot 2 repeats the slot 0 steps with belt2 and isOutput2.
		if (this.belt2 > 0)
		{
			if (this.isOutput2 && this.outputSwitch)
			{
				if (this.fluidId > 0 && this.currentCount <= this.fluidStorageCount && this.currentCount > 0 && cargoTraffic.TryInsertItemAtHead(this.belt2, this.fluidId))
				{
					this.currentCount--;
				}
			}
			else if (!this.isOutput2 && this.inputSwitch)
			{
				if (this.fluidId > 0 && this.currentCount < this.fluidStorageCount && cargoTraffic.TryPickItemAtRear(this.belt2, this.fluidId, null) > 0)
				{
					this.currentCount++;
				}
				if (this.fluidId == 0)
				{
					int num3 = cargoTraffic.TryPickItemAtRear(this.belt2, 0, ItemProto.fluids);
					if (num3 > 0)
					{
						this.fluidId = num3;
						this.currentCount++;
					}
				}
				if (this.currentCount >= this.fluidStorageCount && cargoTraffic.GetItemIdAtRear(this.belt2) == this.fluidId && this.nextTankId > 0)
				{
					TankComponent tankComponent7 = factoryStorage.tankPool[this.nextTankId];
					TankComponent tankComponent8 = tankComponent7;
					while (tankComponent7.currentCount >= tankComponent7.fluidStorageCount)
					{
						if (!tankComponent7.inputSwitch)
						{
							tankComponent8 = factoryStorage.tankPool[tankComponent8.lastTankId];
							break;
						}
						if (tankComponent7.nextTankId <= 0)
						{
							tankComponent8.id = this.id;
							break;
						}
						tankComponent7 = factoryStorage.tankPool[tankComponent7.nextTankId];
						tankComponent8 = tankComponent7;
					}
					if (!tankComponent8.inputSwitch)
					{
						tankComponent8 = factoryStorage.tankPool[tankComponent8.lastTankId];
					}
					bool flag3 = true;
					TankComponent tankComponent9 = factoryStorage.tankPool[tankComponent8.lastTankId];
					if (tankComponent8.id == this.id || tankComponent8.currentCount >= tankComponent8.fluidStorageCount || !tankComponent9.outputSwitch)
					{
						flag3 = false;
					}
					if (flag3 && cargoTraffic.TryPickItemAtRear(this.belt2, this.fluidId, null) > 0)
					{
						if (factoryStorage.tankPool[tankComponent8.id].currentCount == 0)
						{
							factoryStorage.tankPool[tankComponent8.id].fluidId = this.fluidId;
						}
						factoryStorage.tankPool[tankComponent8.id].currentCount++;
					}
				}
			}
		}
		// Slot 3 repeats the slot 0 steps with belt3 and isOutput3.
		if (this.belt3 > 0)
		{
			if (this.isOutput3 && this.outputSwitch)
			{
				if (this.fluidId > 0 && this.currentCount <= this.fluidStorageCount && this.currentCount > 0 && cargoTraffic.TryInsertItemAtHead(this.belt3, this.fluidId))
				{
					this.currentCount--;
					// Returning here ends the tick, since slot 3 is the last.
					return;
				}
			}
			else if (!this.isOutput3 && this.inputSwitch)
			{
				if (this.fluidId > 0 && this.currentCount < this.fluidStorageCount && cargoTraffic.TryPickItemAtRear(this.belt3, this.fluidId, null) > 0)
				{
					this.currentCount++;
				}
				if (this.fluidId == 0)
				{
					int num4 = cargoTraffic.TryPickItemAtRear(this.belt3, 0, ItemProto.fluids);
					if (num4 > 0)
					{
						this.fluidId = num4;
						this.currentCount++;
					}
				}
				if (this.currentCount >= this.fluidStorageCount && cargoTraffic.GetItemIdAtRear(this.belt3) == this.fluidId && this.nextTankId > 0)
				{
					TankComponent tankComponent10 = factoryStorage.tankPool[this.nextTankId];
					TankComponent tankComponent11 = tankComponent10;
					while (tankComponent10.currentCount >= tankComponent10.fluidStorageCount)
					{
						if (!tankComponent10.inputSwitch)
						{
							tankComponent11 = factoryStorage.tankPool[tankComponent11.lastTankId];
							break;
						}
						if (tankComponent10.nextTankId <= 0)
						{
							tankComponent11.id = this.id;
							break;
						}
						tankComponent10 = factoryStorage.tankPool[tankComponent10.nextTankId];
						tankComponent11 = tankComponent10;
					}
					if (!tankComponent11.inputSwitch)
					{
						tankComponent11 = factoryStorage.tankPool[tankComponent11.lastTankId];
					}
					bool flag4 = true;
					TankComponent tankComponent12 = factoryStorage.tankPool[tankComponent11.lastTankId];
					if (tankComponent11.id == this.id || tankComponent11.currentCount >= tankComponent11.fluidStorageCount || !tankComponent12.outputSwitch)
					{
						flag4 = false;
					}
					if (flag4 && cargoTraffic.TryPickItemAtRear(this.belt3, this.fluidId, null) > 0)
					{
						if (factoryStorage.tankPool[tankComponent11.id].currentCount == 0)
						{
							factoryStorage.tankPool[tankComponent11.id].fluidId = this.fluidId;
						}
						factoryStorage.tankPool[tankComponent11.id].currentCount++;
					}
				}
			}
		}
	}

	// Token: 0x0600143B RID: 5179 RVA: 0x00123BB0 File Offset: 0x00121DB0
	public void SetOutputSwitchOpen()
	{
		// Opening an output that is already open changes nothing; the close and input setters
		// follow the same pattern.
		if (this.outputSwitch)
		{
			return;
		}
		this.outputSwitch = true;
	}

	// Token: 0x0600143C RID: 5180 RVA: 0x00123BC4 File Offset: 0x00121DC4
	public void SetOutputSwitchClose()
	{
		if (!this.outputSwitch)
		{
			return;
		}
		this.outputSwitch = false;
	}

	// Token: 0x0600143D RID: 5181 RVA: 0x00123BD7 File Offset: 0x00121DD7
	public void SetInputSwitchOpen()
	{
		if (this.inputSwitch)
		{
			return;
		}
		this.inputSwitch = true;
	}

	// Token: 0x0600143E RID: 5182 RVA: 0x00123BEB File Offset: 0x00121DEB
	public void SetInputSwitchClose()
	{
		if (!this.inputSwitch)
		{
			return;
		}
		this.inputSwitch = false;
	}

	// Token: 0x0600143F RID: 5183 RVA: 0x00123C00 File Offset: 0x00121E00
	public void AlterBelt(int slot, int belt, bool isOutput)
	{
		// Slots 0 to 3 map to belt0 to belt3 and any other slot changes nothing. A belt of 0 or
		// below disables the slot, since GameTick skips it.
		if (slot == 0)
		{
			this.belt0 = belt;
			this.isOutput0 = isOutput;
			return;
		}
		if (slot == 1)
		{
			this.belt1 = belt;
			this.isOutput1 = isOutput;
			return;
		}
		if (slot == 2)
		{
			this.belt2 = belt;
			this.isOutput2 = isOutput;
			return;
		}
		if (slot == 3)
		{
			this.belt3 = belt;
			this.isOutput3 = isOutput;
		}
	}
}
