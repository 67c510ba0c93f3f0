/*
 * Keeps one planet's monster components in a pool where each slot holds the entity id it belongs
 * to. Freed slots go onto a recycle stack and are reused before the cursor grows.
 * NewMonsterComponent and RemoveMonsterComponent edit the pool, GameTick steps the animation of
 * each live monster's entity, and Export and Import write and read the same layout. The import
 * constructor leaves the arrays null, so Import must follow it before any other call.
 */
using System;
using System.IO;

public class MonsterSystem
{
	public PlanetData planet;

	public PlanetFactory factory;

	public int[] monsterPool;

	/// <summary>
	/// Next never-used slot; slot 0 is never handed out, so 0 means no monster.
	/// </summary>
	public int monsterCursor = 1;

	private int monsterCapacity;

	private int[] monsterRecycle;

	private int monsterRecycleCursor;

	public MonsterSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.SetCapacity(8);
	}

	/// <summary>
	/// Import constructor: no arrays exist until Import sizes them.
	/// </summary>
	public MonsterSystem(PlanetData _planet, bool import)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
	}

	private void SetCapacity(int newCapacity)
	{
		int[] oldPool = this.monsterPool;
		this.monsterPool = new int[newCapacity];
		this.monsterRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			// Copies the smaller of old and new capacity. The recycle stack starts empty here:
			// NewMonsterComponent grows only while the stack is empty, and Import refills it
			// afterwards.
			Array.Copy(oldPool, this.monsterPool, (newCapacity > this.monsterCapacity) ? this.monsterCapacity : newCapacity);
		}
		this.monsterCapacity = newCapacity;
	}

	public int NewMonsterComponent(int entityId, PrefabDesc desc)
	{
		int monsterId;
		if (this.monsterRecycleCursor > 0)
		{
			// The most recently freed slot is reused first.
			monsterId = this.monsterRecycle[--this.monsterRecycleCursor];
		}
		else
		{
			monsterId = this.monsterCursor++;
			// The slot just taken equals the capacity, e.g. slot 8 with capacity 8, so the arrays
			// double to 16 before it is written.
			if (monsterId == this.monsterCapacity)
			{
				this.SetCapacity(this.monsterCapacity * 2);
			}
		}
		// The entity records its monster slot, so the link runs both ways; entityId must already
		// index the factory's entity pool.
		this.monsterPool[monsterId] = entityId;
		this.factory.entityPool[entityId].monsterId = monsterId;
		return monsterId;
	}

	public void RemoveMonsterComponent(int id)
	{
		// Out-of-range ids, slot 0 and already-empty slots are ignored, so a second remove cannot
		// push the same id onto the recycle stack twice.
		if (id > 0 && id < this.monsterCursor && this.monsterPool[id] != 0)
		{
			this.monsterPool[id] = 0;
			this.monsterRecycle[this.monsterRecycleCursor++] = id;
		}
	}

	public void GameTick(long time, bool isActive)
	{
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		for (int i = 1; i < this.monsterCursor; i++)
		{
			int entityId = this.monsterPool[i];
			if (entityId > 0)
			{
				// Each live monster's animation advances by one fixed frame of 1/60 s.
				entityAnimPool[entityId].Step(1U, 0.016666668f);
			}
		}
	}

	public void Free()
	{
		this.monsterPool = null;
		this.monsterRecycle = null;
		this.monsterCursor = 1;
		this.monsterCapacity = 0;
		this.monsterRecycleCursor = 0;
	}

	public void Export(BinaryWriter w)
	{
		// Version 0, then capacity, cursor and recycle count, then pool slots 1 to cursor-1 and
		// the recycle stack, in the order Import reads them.
		w.Write(0);
		w.Write(this.monsterCapacity);
		w.Write(this.monsterCursor);
		w.Write(this.monsterRecycleCursor);
		for (int i = 1; i < this.monsterCursor; i++)
		{
			w.Write(this.monsterPool[i]);
		}
		for (int i = 0; i < this.monsterRecycleCursor; i++)
		{
			w.Write(this.monsterRecycle[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		// The version is read but not checked; the saved capacity must cover the cursor and the
		// recycle count, or the loops below run past the arrays.
		this.SetCapacity(r.ReadInt32());
		this.monsterCursor = r.ReadInt32();
		this.monsterRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.monsterCursor; i++)
		{
			this.monsterPool[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.monsterRecycleCursor; i++)
		{
			this.monsterRecycle[i] = r.ReadInt32();
		}
	}
}
