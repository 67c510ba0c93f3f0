/*
 * Owns one FactoryProductionStat per factory index, plus per-item UI stats, favorites and a list
 * of planet ids recorded as factory stats are created. PrepareTick and GameTick forward to every
 * non-null factory stat. GameTick raises onItemChange at most once per tick when any stat flagged
 * a change. Export and Import write and read the pool, the planet ids and the favorites as one
 * versioned record.
 */
using System;
using System.IO;

public class ProductionStatistics
{
	public GameData gameData;

	public FactoryProductionStat[] factoryStatPool;

	public int[] firstCreateIds;

	public int[] favoriteIds;

	public int[] uiProductIndices;

	public ProductStat[] uiProductStats;

	public event Action onItemChange;

	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.factoryStatPool = new FactoryProductionStat[64];
		this.firstCreateIds = new int[0];
		this.favoriteIds = new int[FactoryProductionStat.kItemCapacity];
		this.uiProductIndices = new int[FactoryProductionStat.kItemCapacity];
		// One UI stat per loaded item row, or none when the item table is not loaded.
		int rowCount = (LDB.items != null && LDB.items.dataArray != null) ? LDB.items.dataArray.Length : 0;
		this.uiProductStats = new ProductStat[rowCount];
		for (int i = 0; i < rowCount; i++)
		{
			this.uiProductStats[i] = new ProductStat();
			this.uiProductStats[i].Init();
		}
	}

	public void Free()
	{
		if (this.factoryStatPool != null)
		{
			for (int i = 0; i < this.factoryStatPool.Length; i++)
			{
				if (this.factoryStatPool[i] != null)
				{
					this.factoryStatPool[i].Free();
					this.factoryStatPool[i] = null;
				}
			}
		}
		this.factoryStatPool = null;
		this.firstCreateIds = null;
		this.favoriteIds = null;
		this.uiProductIndices = null;
		this.uiProductStats = null;
		this.gameData = null;
	}

	public void CreateFactoryStat(int index)
	{
		if (index >= this.factoryStatPool.Length)
		{
			FactoryProductionStat[] oldPool = this.factoryStatPool;
			// Grows to at least index + 1 and at least double the old size; e.g. index 70 with 64
			// slots gives 128, and index 200 gives 201.
			this.factoryStatPool = new FactoryProductionStat[Math.Max(index + 1, oldPool.Length * 2)];
			Array.Copy(oldPool, this.factoryStatPool, oldPool.Length);
		}
		if (this.factoryStatPool[index] == null)
		{
			this.factoryStatPool[index] = new FactoryProductionStat();
			this.factoryStatPool[index].Init();
		}
		PlanetFactory factory = (this.gameData != null && this.gameData.factories != null && index < this.gameData.factories.Length) ? this.gameData.factories[index] : null;
		if (factory == null || factory.planet == null)
		{
			return;
		}
		int planetId = factory.planet.id;
		for (int i = 0; i < this.firstCreateIds.Length; i++)
		{
			// A planet id is skipped when any recorded id has the same integer quotient by 100;
			// e.g. 103 is skipped after 101 is stored, but 201 is not.
			if (this.firstCreateIds[i] / 100 == planetId / 100)
			{
				return;
			}
		}
		int[] oldIds = this.firstCreateIds;
		// The array grows by exactly one slot per new id, copying the old entries.
		this.firstCreateIds = new int[oldIds.Length + 1];
		Array.Copy(oldIds, this.firstCreateIds, oldIds.Length);
		this.firstCreateIds[oldIds.Length] = planetId;
	}

	public void PrepareTick()
	{
		for (int i = 0; i < this.factoryStatPool.Length; i++)
		{
			if (this.factoryStatPool[i] != null)
			{
				this.factoryStatPool[i].PrepareTick();
			}
		}
	}

	public void GameTick(long time)
	{
		bool itemChanged = false;
		for (int i = 0; i < this.factoryStatPool.Length; i++)
		{
			if (this.factoryStatPool[i] != null)
			{
				this.factoryStatPool[i].GameTick(time);
				itemChanged |= this.factoryStatPool[i].itemChanged;
				// Each flag is cleared after reading, so the next tick reports only new changes.
				this.factoryStatPool[i].itemChanged = false;
			}
		}
		if (itemChanged && this.onItemChange != null)
		{
			this.onItemChange();
		}
	}

	public void AfterTick()
	{
	}

	public void Export(BinaryWriter w)
	{
		// Each pool slot gets a 1 or 0 presence flag before its data. The favorites section is
		// read back only when the version is 1 or more.
		w.Write(1);
		w.Write(this.factoryStatPool.Length);
		for (int i = 0; i < this.factoryStatPool.Length; i++)
		{
			if (this.factoryStatPool[i] != null)
			{
				w.Write(1);
				this.factoryStatPool[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		w.Write(this.firstCreateIds.Length);
		for (int i = 0; i < this.firstCreateIds.Length; i++)
		{
			w.Write(this.firstCreateIds[i]);
		}
		for (int i = 0; i < this.favoriteIds.Length; i++)
		{
			if (this.favoriteIds[i] != 0)
			{
				// Only nonzero favorites are written, as index and value pairs, and -1 ends the
				// list.
				w.Write(i);
				w.Write(this.favoriteIds[i]);
			}
		}
		w.Write(-1);
	}

	public void Import(BinaryReader r)
	{
		int version = r.ReadInt32();
		int count = r.ReadInt32();
		this.factoryStatPool = new FactoryProductionStat[count];
		for (int i = 0; i < count; i++)
		{
			if (r.ReadInt32() == 1)
			{
				this.factoryStatPool[i] = new FactoryProductionStat();
				this.factoryStatPool[i].Init();
				this.factoryStatPool[i].Import(r);
			}
		}
		int idCount = r.ReadInt32();
		this.firstCreateIds = new int[idCount];
		for (int i = 0; i < idCount; i++)
		{
			this.firstCreateIds[i] = r.ReadInt32();
		}
		// favoriteIds is not reallocated here, so Init must have sized it before Import; a version
		// 0 record leaves it untouched.
		if (version >= 1)
		{
			for (int itemId = r.ReadInt32(); itemId >= 0; itemId = r.ReadInt32())
			{
				this.favoriteIds[itemId] = r.ReadInt32();
			}
		}
	}
}
