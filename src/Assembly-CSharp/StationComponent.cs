/*
 * Holds one logistics station's stores, belt slots, energy and carriers, and does its per-tick
 * work. Each store keeps an item, a count, a cap and totalOrdered, the amount already bought and
 * in flight toward it, so its free room is max - count - totalOrdered. InternalTickLocal and
 * InternalTickRemote first advance their carriers with Advance. Then, for each demanding store,
 * they pick a supplier, pay the round trip's energy up front and call Dispatch, which takes the
 * cargo out of the supplier at once. UpdateNeeds and UpdateBelts trade items with the factory, and
 * Export and Import write and read the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StationComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public SlotData[] slots;

	public StationStore[] storage;

	/// <summary>
	/// One entry per store index, holding the item that store still wants or 0. It has six entries,
	/// so any index past the storage length stays 0.
	/// </summary>
	public int[] needs;

	public int warperCount;

	public int warperMaxCount;

	public int gid;

	public int planetId;

	public string name;

	public bool isStellar;

	public bool isCollector;

	public int[] collectionIds;

	public long energy;

	public long energyMax;

	public int idleDroneCount;

	/// <summary>
	/// Kept equal to the size of workDrones: dispatch adds one, and the count Advance returns is
	/// subtracted.
	/// </summary>
	public int workDroneCount;

	public int idleShipCount;

	public int workShipCount;

	/// <summary>
	/// Carriers out on a trip, drones for same-planet trade and ships for other planets.
	/// </summary>
	public List<DroneData> workDrones = new List<DroneData>();

	public List<DroneData> workShips = new List<DroneData>();

	public const int kStoreCount = 5;

	public const int kStoreMax = 5000;

	public const long kDroneEnergyPerMeter = 20000L;

	public const long kShipEnergyPerMeter = 30000L;

	public void Init(int _id, int _entityId, int _pcId, int slotCount)
	{
		this.id = _id;
		this.entityId = _entityId;
		this.pcId = _pcId;
		this.slots = new SlotData[slotCount];
		this.storage = new StationStore[StationComponent.kStoreCount];
		this.needs = new int[6];
		this.warperCount = 0;
		this.warperMaxCount = 50;
	}

	public void Free()
	{
		this.id = 0;
		this.entityId = 0;
		this.pcId = 0;
		this.slots = null;
		this.storage = null;
		this.needs = null;
	}

	public void UpdateNeeds()
	{
		for (int i = 0; i < this.needs.Length; i++)
		{
			// A store wants its item while its count is below its cap, whatever is already
			// ordered.
			this.needs[i] = (i < this.storage.Length && this.storage[i].itemId > 0 && this.storage[i].count < this.storage[i].max) ? this.storage[i].itemId : 0;
		}
	}

	/// <summary>
	/// Fills only the first store holding the item and returns how much fit. With a cap of 100, a
	/// count of 95 and a request of 10, it adds 5 and returns 5. It returns 0 when no store holds
	/// the item.
	/// </summary>
	public int AddItem(int itemId, int count)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			if (this.storage[i].itemId == itemId)
			{
				int add = this.storage[i].max - this.storage[i].count;
				add = (add < count) ? add : count;
				this.storage[i].count += add;
				return add;
			}
		}
		return 0;
	}

	/// <summary>
	/// An itemId of 0 takes from the first non-empty store. The count is cut to the store's stock,
	/// and both refs come back 0 when nothing matches.
	/// </summary>
	public void TakeItem(ref int itemId, ref int count)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			if (this.storage[i].itemId > 0 && this.storage[i].count > 0 && (itemId == 0 || this.storage[i].itemId == itemId))
			{
				itemId = this.storage[i].itemId;
				count = (count < this.storage[i].count) ? count : this.storage[i].count;
				this.storage[i].count -= count;
				return;
			}
		}
		itemId = 0;
		count = 0;
	}

	/// <summary>
	/// Same as the overload above, but a store's item must also appear in the given needs.
	/// </summary>
	public void TakeItem(ref int itemId, ref int count, int[] needs)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			int storeItem = this.storage[i].itemId;
			if (storeItem > 0 && this.storage[i].count > 0 && (itemId == 0 || storeItem == itemId) && Array.IndexOf(needs, storeItem) >= 0)
			{
				itemId = storeItem;
				count = (count < this.storage[i].count) ? count : this.storage[i].count;
				this.storage[i].count -= count;
				return;
			}
		}
		itemId = 0;
		count = 0;
	}

	public void UpdateBelts(CargoTraffic traffic)
	{
		for (int i = 0; i < this.slots.Length; i++)
		{
			int beltId = this.slots[i].beltId;
			if (beltId <= 0)
			{
				continue;
			}
			if (this.slots[i].dir == IODir.Output)
			{
				// A slot's storageIdx is one-based, and 0 links to no store.
				int index = this.slots[i].storageIdx - 1;
				// Moves at most one item per slot per call. The count falls only when the belt
				// took the item.
				if (index >= 0 && index < this.storage.Length && this.storage[index].count > 0 && traffic.TryInsertItemAtHead(beltId, this.storage[index].itemId))
				{
					this.storage[index].count--;
				}
			}
			else if (this.slots[i].dir == IODir.Input)
			{
				int itemId = traffic.GetItemIdAtRear(beltId);
				// The item leaves the belt only if a store accepted it, so a full or unmatched
				// store leaves it waiting at the rear.
				if (itemId > 0 && this.AddItem(itemId, 1) == 1)
				{
					traffic.TryPickItemAtRear(beltId, itemId, null);
				}
			}
		}
	}

	// drones of a demanding store fly to a station of the planet that supplies its item, take it and bring it home
	public void InternalTickLocal(PlanetTransport transport, float droneSpeed, int droneCarries, long energyPerMeter)
	{
		EntityData[] entityPool = transport.factory.entityPool;
		// Carriers that came home this tick stop counting as working. Advance has already made
		// them idle.
		this.workDroneCount -= this.Advance(this.workDrones, false);
		for (int i = 0; i < this.storage.Length && this.idleDroneCount > 0; i++)
		{
			int room = this.storage[i].max - this.storage[i].count - this.storage[i].totalOrdered;
			if (this.storage[i].localLogic != ELogisticStorage.Demand || this.storage[i].itemId <= 0 || room <= 0)
			{
				continue;
			}
			for (int j = 1; j < transport.stationCursor; j++)
			{
				StationComponent other = transport.stationPool[j];
				// Takes the lowest-id other station on the planet with the item in local supply
				// and in stock.
				int index = (other != null && other != this && other.id == j) ? other.StoreIndex(this.storage[i].itemId, ELogisticStorage.Supply, true) : -1;
				if (index < 0)
				{
					continue;
				}
				float distance = Vector3.Distance(entityPool[this.entityId].pos, entityPool[other.entityId].pos);
				// The round-trip distance is cut to whole meters before pricing. For example, 50.7
				// m gives 101 m, and 101 × 20000 = 2,020,000 energy.
				long cost = (long)(distance * 2f) * energyPerMeter;
				if (this.energy < cost)
				{
					// An unaffordable trip sends nothing for this store this tick and does not try
					// other suppliers. The loop goes on to the next store.
					break;
				}
				// maxt is the time for one leg. Advance uses it for both the outbound and the
				// return leg.
				this.Dispatch(this.workDrones, i, other, index, Math.Min(droneCarries, room), j, distance / droneSpeed);
				this.energy -= cost;
				this.idleDroneCount--;
				this.workDroneCount++;
				break;
			}
		}
	}

	// ships of a demanding store of a stellar station fly to a stellar station of another planet that supplies its item,
	// warping (one space warper) when the way is long and warp drives are known
	public void InternalTickRemote(GameData gameData, AstroPose[] astroPoses, GameHistoryData history, long energyPerMeter)
	{
		this.workShipCount -= this.Advance(this.workShips, true);
		// Only stellar stations send ships, and each demanding store sends at most one per tick.
		for (int i = 0; i < this.storage.Length && this.isStellar && this.idleShipCount > 0; i++)
		{
			int room = this.storage[i].max - this.storage[i].count - this.storage[i].totalOrdered;
			if (this.storage[i].remoteLogic != ELogisticStorage.Demand || this.storage[i].itemId <= 0 || room <= 0)
			{
				continue;
			}
			int index;
			StationComponent other = this.RemoteSupplier(gameData, this.storage[i].itemId, out index);
			if (other == null)
			{
				continue;
			}
			double distance = (astroPoses[other.planetId].uPos - astroPoses[this.planetId].uPos).magnitude;
			bool warp = history.logisticShipWarpDrive && this.warperCount > 0 && distance > 100000.0;
			// A warp trip costs a hundredth as much. For example, 200,000 m warped gives 200,000 ×
			// 2 / 100 = 4000, and 4000 × 30000 = 120,000,000 energy.
			long cost = (long)(distance * 2.0 / (warp ? 100.0 : 1.0)) * energyPerMeter;
			if (this.energy < cost)
			{
				// A trip this station cannot afford skips only this store.
				continue;
			}
			this.Dispatch(this.workShips, i, other, index, Math.Min(history.logisticShipCarries, room), other.id, (float)(distance / (warp ? history.logisticShipWarpSpeedModified : history.logisticShipSailSpeedModified)));
			this.warperCount -= warp ? 1 : 0;
			this.energy -= cost;
			this.idleShipCount--;
			this.workShipCount++;
		}
	}

	/// <summary>
	/// Returns the first match in factory order, then station id order: a stellar station on
	/// another planet with the item in remote supply and in stock. When nothing matches, index is
	/// -1.
	/// </summary>
	private StationComponent RemoteSupplier(GameData gameData, int itemId, out int index)
	{
		for (int k = 0; k < gameData.factoryCount; k++)
		{
			PlanetTransport transport = (gameData.factories[k] != null) ? gameData.factories[k].transport : null;
			for (int j = 1; transport != null && j < transport.stationCursor; j++)
			{
				StationComponent other = transport.stationPool[j];
				index = (other != null && other.id == j && other.isStellar && other.planetId != this.planetId) ? other.StoreIndex(itemId, ELogisticStorage.Supply, false) : -1;
				if (index >= 0)
				{
					return other;
				}
			}
		}
		index = -1;
		return null;
	}

	private int StoreIndex(int itemId, ELogisticStorage logic, bool local)
	{
		for (int i = 0; i < this.storage.Length; i++)
		{
			// Requiring stock means an empty supplier is never chosen, so Dispatch never takes
			// from an empty store.
			if (this.storage[i].itemId == itemId && this.storage[i].count > 0 && (local ? this.storage[i].localLogic : this.storage[i].remoteLogic) == logic)
			{
				return i;
			}
		}
		return -1;
	}

	private void Dispatch(List<DroneData> work, int index, StationComponent other, int otherIndex, int count, int endId, float maxt)
	{
		DroneData drone = default(DroneData);
		drone.endId = endId;
		drone.itemId = this.storage[index].itemId;
		// Cargo is capped by the supplier's stock and leaves the supplier at once. totalOrdered
		// reserves the room at home until the carrier unloads.
		drone.itemCount = Math.Min(count, other.storage[otherIndex].count);
		drone.direction = 1;
		drone.maxt = maxt;
		other.storage[otherIndex].count -= drone.itemCount;
		this.storage[index].totalOrdered += drone.itemCount;
		work.Add(drone);
	}

	// moves the carriers one tick; those back home unload and become idle: returns their count
	private int Advance(List<DroneData> work, bool ships)
	{
		int back = 0;
		// Walks backward so RemoveAt does not shift entries that have not been visited yet.
		for (int i = work.Count - 1; i >= 0; i--)
		{
			DroneData drone = work[i];
			// Each call adds the same fixed step to the carrier's leg time.
			drone.t += 0.016666668f;
			// The outbound leg ends by turning around with t reset, so the return leg takes maxt
			// again.
			if (drone.t >= drone.maxt && drone.direction == 1)
			{
				drone.direction = -1;
				drone.t = 0f;
			}
			else if (drone.t >= drone.maxt)
			{
				// Unloads into the first store holding the item, and lowers its totalOrdered by
				// the cargo, never below 0.
				for (int j = 0; j < this.storage.Length; j++)
				{
					if (this.storage[j].itemId == drone.itemId)
					{
						this.storage[j].count += drone.itemCount;
						this.storage[j].totalOrdered = Math.Max(0, this.storage[j].totalOrdered - drone.itemCount);
						drone.itemCount = 0;
						break;
					}
				}
				work.RemoveAt(i);
				back++;
				if (ships)
				{
					this.idleShipCount++;
				}
				else
				{
					this.idleDroneCount++;
				}
				continue;
			}
			// DroneData is a struct, so the changed copy has to be written back. Removed carriers
			// skip this.
			work[i] = drone;
		}
		return back;
	}

	public void Export(BinaryWriter w)
	{
		// Version 1 adds the collector fields after isStellar.
		w.Write(1);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.warperCount);
		w.Write(this.warperMaxCount);
		w.Write(this.slots.Length);
		for (int i = 0; i < this.slots.Length; i++)
		{
			w.Write((int)this.slots[i].dir);
			w.Write(this.slots[i].beltId);
			w.Write(this.slots[i].storageIdx);
			w.Write(this.slots[i].counter);
		}
		w.Write(this.storage.Length);
		for (int i = 0; i < this.storage.Length; i++)
		{
			w.Write(this.storage[i].itemId);
			w.Write(this.storage[i].count);
			w.Write(this.storage[i].max);
			w.Write(this.storage[i].totalOrdered);
			w.Write((int)this.storage[i].localLogic);
			w.Write((int)this.storage[i].remoteLogic);
		}
		w.Write(this.gid);
		w.Write(this.planetId);
		// A null name is written as empty and reads back as an empty string.
		w.Write(this.name ?? string.Empty);
		w.Write(this.isStellar);
		w.Write(this.isCollector);
		w.Write((this.collectionIds != null) ? this.collectionIds.Length : 0);
		for (int i = 0; this.collectionIds != null && i < this.collectionIds.Length; i++)
		{
			w.Write(this.collectionIds[i]);
		}
		w.Write(this.energy);
		w.Write(this.energyMax);
		w.Write(this.idleDroneCount);
		w.Write(this.idleShipCount);
		w.Write(this.workDrones.Count);
		this.workDrones.ForEach(d => d.Export(w));
		w.Write(this.workShips.Count);
		this.workShips.ForEach(d => d.Export(w));
	}

	public void Import(BinaryReader r)
	{
		int version = r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.warperCount = r.ReadInt32();
		this.warperMaxCount = r.ReadInt32();
		this.slots = new SlotData[r.ReadInt32()];
		for (int i = 0; i < this.slots.Length; i++)
		{
			this.slots[i].dir = (IODir)r.ReadInt32();
			this.slots[i].beltId = r.ReadInt32();
			this.slots[i].storageIdx = r.ReadInt32();
			this.slots[i].counter = r.ReadInt32();
		}
		this.storage = new StationStore[r.ReadInt32()];
		for (int i = 0; i < this.storage.Length; i++)
		{
			this.storage[i].itemId = r.ReadInt32();
			this.storage[i].count = r.ReadInt32();
			this.storage[i].max = r.ReadInt32();
			this.storage[i].totalOrdered = r.ReadInt32();
			this.storage[i].localLogic = (ELogisticStorage)r.ReadInt32();
			this.storage[i].remoteLogic = (ELogisticStorage)r.ReadInt32();
		}
		this.gid = r.ReadInt32();
		this.planetId = r.ReadInt32();
		this.name = r.ReadString();
		this.isStellar = r.ReadBoolean();
		// Data older than version 1 has no collector fields, so they keep their defaults: false
		// and null.
		if (version >= 1)
		{
			this.isCollector = r.ReadBoolean();
			this.collectionIds = new int[r.ReadInt32()];
			for (int i = 0; i < this.collectionIds.Length; i++)
			{
				this.collectionIds[i] = r.ReadInt32();
			}
		}
		this.energy = r.ReadInt64();
		this.energyMax = r.ReadInt64();
		this.idleDroneCount = r.ReadInt32();
		this.idleShipCount = r.ReadInt32();
		// Appends to the existing carrier lists, so a fresh component is expected.
		for (int n = r.ReadInt32(), i = 0; i < n; i++)
		{
			DroneData drone = default(DroneData);
			drone.Import(r);
			this.workDrones.Add(drone);
		}
		for (int n = r.ReadInt32(), i = 0; i < n; i++)
		{
			DroneData ship = default(DroneData);
			ship.Import(r);
			this.workShips.Add(ship);
		}
		// Work counts are not saved; they are rebuilt from the lists. needs starts as zeros until
		// the next UpdateNeeds.
		this.workDroneCount = this.workDrones.Count;
		this.workShipCount = this.workShips.Count;
		this.needs = new int[6];
	}
}
