/*
 * Keeps one planet's logistics stations in a pool indexed by station id and runs them each tick.
 * NewStationComponent takes a freed id from a stack when one exists, or else the next never-used
 * id from a rising cursor, doubling the arrays when that cursor reaches the capacity.
 * RemoveStationComponent pushes ids back onto the stack. GameTickBeforePower sets each station's
 * energy request, and GameTick credits the share its network served before each station dispatches
 * carriers, refreshes its needs and works its belts. Export and Import write and read the pool,
 * the cursors and the freed-id stack in the same order.
 */
using System;
using System.IO;

public class PlanetTransport
{
	public GameData gameData;

	public PlanetData planet;

	public PlanetFactory factory;

	public StationComponent[] stationPool;

	/// <summary>
	/// Id 0 is never handed out, and the methods here treat a stationId of 0 as no station. Every
	/// loop over stations runs from 1 to just below this cursor.
	/// </summary>
	public int stationCursor = 1;

	private int stationCapacity;

	/// <summary>
	/// Stack of freed ids, with its top at stationRecycleCursor - 1. It never holds more ids than
	/// have been used, so its length equals the capacity.
	/// </summary>
	private int[] stationRecycle;

	private int stationRecycleCursor;

	public LogisticDroneRenderer droneRenderer;

	public PlanetTransport(GameData _gameData, PlanetData _planet)
	{
		this.gameData = _gameData;
		this.planet = _planet;
		this.factory = this.planet.factory;
		// Starts with room for ids 1 to 15. The 16th id triggers the first doubling.
		this.SetStationCapacity(16);
		this.droneRenderer = new LogisticDroneRenderer(this);
	}

	/// <summary>
	/// Leaves the pool and stack unallocated. Import allocates them from the saved capacity, so
	/// Import has to follow before any other use.
	/// </summary>
	public PlanetTransport(GameData _gameData, PlanetData _planet, bool import)
	{
		this.gameData = _gameData;
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.droneRenderer = new LogisticDroneRenderer(this);
	}

	public void Free()
	{
		if (this.stationPool != null)
		{
			for (int i = 0; i < this.stationPool.Length; i++)
			{
				if (this.stationPool[i] != null)
				{
					this.stationPool[i].Free();
					this.stationPool[i] = null;
				}
			}
		}
		this.stationPool = null;
		this.stationRecycle = null;
		this.stationCursor = 1;
		this.stationCapacity = 0;
		this.stationRecycleCursor = 0;
		this.droneRenderer = null;
	}

	/// <summary>
	/// Copies the smaller of the old and new capacities' worth of stations. The freed-id stack is
	/// made anew and empty: growth from NewStationComponent only happens when the stack is empty,
	/// and Import fills the stack after calling this.
	/// </summary>
	private void SetStationCapacity(int newCapacity)
	{
		StationComponent[] oldPool = this.stationPool;
		this.stationPool = new StationComponent[newCapacity];
		this.stationRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.stationPool, (newCapacity > this.stationCapacity) ? this.stationCapacity : newCapacity);
		}
		this.stationCapacity = newCapacity;
	}

	public StationComponent NewStationComponent(int entityId, int pcId, PrefabDesc desc)
	{
		int stationId;
		if (this.stationRecycleCursor > 0)
		{
			// Last freed, first reused.
			stationId = this.stationRecycle[--this.stationRecycleCursor];
		}
		else
		{
			stationId = this.stationCursor++;
			// With capacity 16, id 16 equals the capacity. The pool grows to 32 before the station
			// is stored at index 16, which would otherwise be out of range.
			if (stationId == this.stationCapacity)
			{
				this.SetStationCapacity(this.stationCapacity * 2);
			}
		}
		StationComponent stationComponent = new StationComponent();
		stationComponent.Init(stationId, entityId, pcId, (desc.slotPoses != null) ? desc.slotPoses.Length : 0);
		stationComponent.planetId = this.planet.id;
		stationComponent.isStellar = desc.isStellarStation;
		stationComponent.energyMax = desc.stationMaxEnergyAcc;
		this.stationPool[stationId] = stationComponent;
		// Links the entity to its station so callers can find the station from the entity.
		this.factory.entityPool[entityId].stationId = stationId;
		return stationComponent;
	}

	public void RemoveStationComponent(int id)
	{
		// The id check keeps a slot from being freed twice. A second free would push the same id
		// onto the stack twice, and two later stations would then share it.
		if (id > 0 && this.stationPool[id] != null && this.stationPool[id].id == id)
		{
			this.stationPool[id].Free();
			this.stationPool[id] = null;
			this.stationRecycle[this.stationRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Moves into the package only what it can hold, and the station keeps the rest. Idle drones
	/// and ships go back as items 5001 and 5002, and warpers as item 1210.
	/// </summary>
	public void TakeBackItems_Station(StorageComponent package, int stationId)
	{
		StationComponent stationComponent = (stationId > 0) ? this.stationPool[stationId] : null;
		if (stationComponent == null || package == null)
		{
			return;
		}
		for (int i = 0; i < stationComponent.storage.Length; i++)
		{
			int itemId = stationComponent.storage[i].itemId;
			int count = stationComponent.storage[i].count;
			if (itemId > 0 && count > 0)
			{
				int added = package.AddItemStacked(itemId, count);
				UIItemup.Up(itemId, added);
				stationComponent.storage[i].count -= added;
			}
		}
		int[] counts = { stationComponent.idleDroneCount, stationComponent.idleShipCount };
		for (int i = 0; i < 2; i++)
		{
			int added = package.AddItemStacked(5001 + i, counts[i]);
			UIItemup.Up(5001 + i, added);
			counts[i] -= added;
		}
		stationComponent.idleDroneCount = counts[0];
		stationComponent.idleShipCount = counts[1];
		if (stationComponent.warperCount > 0)
		{
			int added = package.AddItemStacked(1210, stationComponent.warperCount);
			UIItemup.Up(1210, added);
			stationComponent.warperCount -= added;
		}
	}

	public void SetStationStorage(int stationId, int storageIdx, int itemId, int itemCountMax, ELogisticStorage localLogic, ELogisticStorage remoteLogic, StorageComponent package)
	{
		StationComponent stationComponent = (stationId > 0) ? this.stationPool[stationId] : null;
		if (stationComponent == null || storageIdx < 0 || storageIdx >= stationComponent.storage.Length)
		{
			return;
		}
		StationStore[] storage = stationComponent.storage;
		// When the item changes, the old stock goes to the package first. If any stock is left
		// over, the popup and return leave the store's item, count and settings as they were.
		if (storage[storageIdx].itemId != itemId && storage[storageIdx].count > 0 && package != null)
		{
			int added = package.AddItemStacked(storage[storageIdx].itemId, storage[storageIdx].count);
			UIItemup.Up(storage[storageIdx].itemId, added);
			storage[storageIdx].count -= added;
			if (storage[storageIdx].count > 0)
			{
				UIRealtimeTip.Popup(StringTranslate.Translate("背包已满"), true, 0);
				return;
			}
		}
		// A changed item starts from zero stock and zero ordered. Without a package, the old count
		// is dropped here.
		if (storage[storageIdx].itemId != itemId)
		{
			storage[storageIdx].count = 0;
			storage[storageIdx].totalOrdered = 0;
		}
		storage[storageIdx].itemId = itemId;
		storage[storageIdx].max = itemCountMax;
		storage[storageIdx].localLogic = localLogic;
		// Only stellar stations may trade remotely, so other stations always get None.
		storage[storageIdx].remoteLogic = stationComponent.isStellar ? remoteLogic : ELogisticStorage.None;
	}

	public void GameTickBeforePower(long time, bool isActive)
	{
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		for (int i = 1; i < this.stationCursor; i++)
		{
			StationComponent stationComponent = this.stationPool[i];
			if (stationComponent != null && stationComponent.id == i && stationComponent.pcId > 0)
			{
				// Asks for power only while the station is below energyMax, so a full station
				// draws nothing.
				consumerPool[stationComponent.pcId].SetRequiredEnergy(stationComponent.energy < stationComponent.energyMax);
			}
		}
	}

	public void GameTick(long time, bool isActive)
	{
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerSystem powerSystem = this.factory.powerSystem;
		GameHistoryData history = this.gameData.history;
		for (int i = 1; i < this.stationCursor; i++)
		{
			StationComponent stationComponent = this.stationPool[i];
			if (stationComponent != null && stationComponent.id == i)
			{
				if (stationComponent.pcId > 0)
				{
					PowerConsumerComponent consumer = powerSystem.consumerPool[stationComponent.pcId];
					// A network id outside the serve table, or no table at all, counts as nothing
					// served.
					float served = (consumer.networkId > 0 && powerSystem.networkServes != null && consumer.networkId < powerSystem.networkServes.Length) ? powerSystem.networkServes[consumer.networkId] : 0f;
					// Credits the requested energy scaled by the served fraction, capped at
					// energyMax. For example, a request of 1000 at a served fraction of 0.5 adds
					// 500.
					stationComponent.energy = Math.Min(stationComponent.energyMax, stationComponent.energy + (long)((double)consumer.requiredEnergy * (double)served));
				}
				// Energy is credited before dispatch so this tick's trips can spend it. Needs are
				// refreshed after dispatch and belts.
				stationComponent.InternalTickLocal(this, history.logisticDroneSpeedModified, history.logisticDroneCarries, StationComponent.kDroneEnergyPerMeter);
				stationComponent.InternalTickRemote(this.gameData, this.gameData.galaxy.astroPoses, history, StationComponent.kShipEnergyPerMeter);
				stationComponent.UpdateNeeds();
				stationComponent.UpdateBelts(this.factory.cargoTraffic);
				// Stores the station's own array, so later UpdateNeeds calls show up in
				// entityNeeds without copying.
				entityNeeds[stationComponent.entityId] = stationComponent.needs;
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		// Writes the layout version, capacity, both cursors, then one marker per id (the id for a
		// live station followed by its data, or 0 for an empty slot), then the freed ids.
		w.Write(0);
		w.Write(this.stationCapacity);
		w.Write(this.stationCursor);
		w.Write(this.stationRecycleCursor);
		for (int i = 1; i < this.stationCursor; i++)
		{
			if (this.stationPool[i] != null && this.stationPool[i].id == i)
			{
				w.Write(i);
				this.stationPool[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int i = 0; i < this.stationRecycleCursor; i++)
		{
			w.Write(this.stationRecycle[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		// Reads past the layout version without checking it.
		r.ReadInt32();
		this.SetStationCapacity(r.ReadInt32());
		this.stationCursor = r.ReadInt32();
		this.stationRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.stationCursor; i++)
		{
			// Only a marker equal to i has station data after it. A 0 marker leaves the slot null.
			if (r.ReadInt32() == i)
			{
				this.stationPool[i] = new StationComponent();
				this.stationPool[i].Import(r);
			}
		}
		for (int i = 0; i < this.stationRecycleCursor; i++)
		{
			this.stationRecycle[i] = r.ReadInt32();
		}
	}
}
