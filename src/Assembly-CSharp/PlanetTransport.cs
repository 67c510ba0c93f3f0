using System;
using System.IO;

public class PlanetTransport
{
	public GameData gameData;

	public PlanetData planet;

	public PlanetFactory factory;

	public StationComponent[] stationPool;

	public int stationCursor = 1;

	private int stationCapacity;

	private int[] stationRecycle;

	private int stationRecycleCursor;

	public LogisticDroneRenderer droneRenderer;

	public PlanetTransport(GameData _gameData, PlanetData _planet)
	{
		this.gameData = _gameData;
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.SetStationCapacity(16);
		this.droneRenderer = new LogisticDroneRenderer(this);
	}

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
			stationId = this.stationRecycle[--this.stationRecycleCursor];
		}
		else
		{
			stationId = this.stationCursor++;
			if (stationId == this.stationCapacity)
			{
				this.SetStationCapacity(this.stationCapacity * 2);
			}
		}
		StationComponent stationComponent = new StationComponent();
		stationComponent.Init(stationId, entityId, pcId, (desc.slotPoses != null) ? desc.slotPoses.Length : 0);
		this.stationPool[stationId] = stationComponent;
		this.factory.entityPool[entityId].stationId = stationId;
		return stationComponent;
	}

	public void RemoveStationComponent(int id)
	{
		if (id > 0 && this.stationPool[id] != null && this.stationPool[id].id == id)
		{
			this.stationPool[id].Free();
			this.stationPool[id] = null;
			this.stationRecycle[this.stationRecycleCursor++] = id;
		}
	}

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
		if (stationComponent.warperCount > 0)
		{
			int added = package.AddItemStacked(1210, stationComponent.warperCount);
			UIItemup.Up(1210, added);
			stationComponent.warperCount -= added;
		}
	}

	public void GameTickBeforePower(long time, bool isActive)
	{
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		for (int i = 1; i < this.stationCursor; i++)
		{
			StationComponent stationComponent = this.stationPool[i];
			if (stationComponent != null && stationComponent.id == i && stationComponent.pcId > 0)
			{
				consumerPool[stationComponent.pcId].SetRequiredEnergy(true);
			}
		}
	}

	public void GameTick(long time, bool isActive)
	{
		int[][] entityNeeds = this.factory.entityNeeds;
		for (int i = 1; i < this.stationCursor; i++)
		{
			StationComponent stationComponent = this.stationPool[i];
			if (stationComponent != null && stationComponent.id == i)
			{
				stationComponent.UpdateNeeds();
				stationComponent.UpdateBelts(this.factory.cargoTraffic);
				entityNeeds[stationComponent.entityId] = stationComponent.needs;
			}
		}
	}

	public void Export(BinaryWriter w)
	{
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
		r.ReadInt32();
		this.SetStationCapacity(r.ReadInt32());
		this.stationCursor = r.ReadInt32();
		this.stationRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.stationCursor; i++)
		{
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
