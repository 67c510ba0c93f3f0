/*
 * Keeps the per-planet pools of production machines (miners, inserters, assemblers, fractionators,
 * ejectors, silos and labs) and steps them every game tick. Each kind uses the same scheme: a
 * growable array with slot 0 left unused, a cursor marking the next never-used slot, and a stack
 * of freed ids that New*Component pops before it takes a fresh slot, while Remove*Component zeroes
 * the id and pushes it back. GameTickBeforePower writes each machine's state into the power
 * consumer pool. GameTick updates machines and research using the served fraction of each power
 * network, and GameTickInserters moves items between entities. Target and belt setters wire
 * components to entities, TakeBackItems_* returns held items to a player's package, and
 * Export/Import serialize every pool in one fixed order.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Pool entries are changed in place through the array (pool[i].field = ...) and are never
/// constructed, so each component type is a value type. A slot whose id field is 0 counts as empty,
/// and a live slot always holds its own index as id.
/// </summary>
public class FactorySystem
{
	/// <summary>
	/// Starting capacities are 256 for miners, inserters, assemblers and labs and 32 for
	/// fractionators, ejectors and silos; each doubles on demand. The factory, traffic and storage
	/// shortcuts are read from the planet, so planet.factory must already be set.
	/// </summary>
	public FactorySystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.traffic = this.factory.cargoTraffic;
		this.storage = this.factory.factoryStorage;
		this.SetMinerCapacity(256);
		this.SetInserterCapacity(256);
		this.SetAssemblerCapacity(256);
		this.SetFractionateCapacity(32);
		this.SetEjectorCapacity(32);
		this.SetSiloCapacity(32);
		this.SetLabCapacity(256);
	}
	/// <summary>
	/// Load-time constructor that leaves every pool null. Import allocates each pool through its
	/// SetXCapacity call with the saved capacity, so Import must run before any New, Remove or tick
	/// method.
	/// </summary>
	public FactorySystem(PlanetData _planet, bool import)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.traffic = this.factory.cargoTraffic;
		this.storage = this.factory.factoryStorage;
	}
	/// <summary>
	/// Drops every pool and recycle stack, resets each cursor to 1 and each capacity to 0. Miner
	/// vein arrays are cleared slot by slot before the pool itself is dropped. After this,
	/// New*Component would index a null pool until a SetXCapacity call, as Import makes,
	/// reallocates it.
	/// </summary>
	public void Free()
	{
		if(minerPool != null) {
			for(int i = 0; i < minerPool.Length; i++) {
				minerPool[i].veins = null;
			}
		}
		minerPool = null;
		minerCursor = 1;
		minerCapacity = 0;
		minerRecycle = null;
		minerRecycleCursor = 0;
		inserterPool = null;
		inserterCursor = 1;
		inserterCapacity = 0;
		inserterRecycle = null;
		inserterRecycleCursor = 0;
		assemblerPool = null;
		assemblerCursor = 1;
		assemblerCapacity = 0;
		assemblerRecycle = null;
		assemblerRecycleCursor = 0;
		fractionatePool = null;
		fractionateCursor = 1;
		fractionateCapacity = 0;
		fractionateRecycle = null;
		fractionateRecycleCursor = 0;
		ejectorPool = null;
		ejectorCursor = 1;
		ejectorCapacity = 0;
		ejectorRecycle = null;
		ejectorRecycleCursor = 0;
		siloPool = null;
		siloCursor = 1;
		siloCapacity = 0;
		siloRecycle = null;
		siloRecycleCursor = 0;
		labPool = null;
		labCursor = 1;
		labCapacity = 0;
		labRecycle = null;
		labRecycleCursor = 0;
	}
	/// <summary>
	/// Layout: a leading 0, then for each kind in the order miner, inserter, assembler,
	/// fractionator, ejector, silo, lab come its capacity, cursor, recycle count, the entries
	/// 1..cursor-1 and the recycled ids. Import reads the same sequence, so any change here must be
	/// mirrored there in the same order.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(minerCapacity);
		w.Write(minerCursor);
		w.Write(minerRecycleCursor);
		// Slot 0 is never written. Freed slots inside 1..cursor-1 are exported as well, so every
		// id keeps its index after a reload and the recycled ids still point at empty slots.
		for(int i = 1; i < minerCursor; i++) {
			minerPool[i].Export(w);
		}
		for(int i = 0; i < minerRecycleCursor; i++) {
			w.Write(minerRecycle[i]);
		}
		w.Write(inserterCapacity);
		w.Write(inserterCursor);
		w.Write(inserterRecycleCursor);
		for(int i = 1; i < inserterCursor; i++) {
			inserterPool[i].Export(w);
		}
		for(int i = 0; i < inserterRecycleCursor; i++) {
			w.Write(inserterRecycle[i]);
		}
		w.Write(assemblerCapacity);
		w.Write(assemblerCursor);
		w.Write(assemblerRecycleCursor);
		for(int i = 1; i < assemblerCursor; i++) {
			assemblerPool[i].Export(w);
		}
		for(int i = 0; i < assemblerRecycleCursor; i++) {
			w.Write(assemblerRecycle[i]);
		}
		w.Write(fractionateCapacity);
		w.Write(fractionateCursor);
		w.Write(fractionateRecycleCursor);
		for(int i = 1; i < fractionateCursor; i++) {
			fractionatePool[i].Export(w);
		}
		for(int i = 0; i < fractionateRecycleCursor; i++) {
			w.Write(fractionateRecycle[i]);
		}
		w.Write(ejectorCapacity);
		w.Write(ejectorCursor);
		w.Write(ejectorRecycleCursor);
		for(int i = 1; i < ejectorCursor; i++) {
			ejectorPool[i].Export(w);
		}
		for(int i = 0; i < ejectorRecycleCursor; i++) {
			w.Write(ejectorRecycle[i]);
		}
		w.Write(siloCapacity);
		w.Write(siloCursor);
		w.Write(siloRecycleCursor);
		for(int i = 1; i < siloCursor; i++) {
			siloPool[i].Export(w);
		}
		for(int i = 0; i < siloRecycleCursor; i++) {
			w.Write(siloRecycle[i]);
		}
		w.Write(labCapacity);
		w.Write(labCursor);
		w.Write(labRecycleCursor);
		for(int i = 1; i < labCursor; i++) {
			labPool[i].Export(w);
		}
		for(int i = 0; i < labRecycleCursor; i++) {
			w.Write(labRecycle[i]);
		}
	}
	/// <summary>
	/// Reads the Export layout back. Each kind's capacity is applied before its cursor and entries
	/// because SetXCapacity reallocates both the pool and the recycle stack; entries read first
	/// would be discarded. For example, a saved capacity of 512 and cursor 300 yields a 512-slot
	/// pool whose entries 1..299 are read in place.
	/// </summary>
	public void Import(BinaryReader r)
	{
		// Leading value that Export always writes as 0; read and discarded.
		r.ReadInt32();
		int num = 0;
		num = r.ReadInt32();
		this.SetMinerCapacity(num);
		// Cursor and recycle count come straight from the stream and must fit within the capacity
		// just applied, or the loops below index past the arrays.
		this.minerCursor = r.ReadInt32();
		this.minerRecycleCursor = r.ReadInt32();
		for(int i = 1; i < this.minerCursor; i++) {
			this.minerPool[i].Import(r);
		}
		for(int i = 0; i < this.minerRecycleCursor; i++) {
			this.minerRecycle[i] = r.ReadInt32();
		}
		num = r.ReadInt32();
		this.SetInserterCapacity(num);
		this.inserterCursor = r.ReadInt32();
		this.inserterRecycleCursor = r.ReadInt32();
		for(int i = 1; i < this.inserterCursor; i++) {
			this.inserterPool[i].Import(r);
		}
		for(int i = 0; i < this.inserterRecycleCursor; i++) {
			this.inserterRecycle[i] = r.ReadInt32();
		}
		num = r.ReadInt32();
		this.SetAssemblerCapacity(num);
		this.assemblerCursor = r.ReadInt32();
		this.assemblerRecycleCursor = r.ReadInt32();
		for(int i = 1; i < this.assemblerCursor; i++) {
			this.assemblerPool[i].Import(r);
		}
		for(int i = 0; i < this.assemblerRecycleCursor; i++) {
			this.assemblerRecycle[i] = r.ReadInt32();
		}
		num = r.ReadInt32();
		this.SetFractionateCapacity(num);
		this.fractionateCursor = r.ReadInt32();
		this.fractionateRecycleCursor = r.ReadInt32();
		for(int i = 1; i < this.fractionateCursor; i++) {
			this.fractionatePool[i].Import(r);
		}
		for(int i = 0; i < this.fractionateRecycleCursor; i++) {
			this.fractionateRecycle[i] = r.ReadInt32();
		}
		num = r.ReadInt32();
		this.SetEjectorCapacity(num);
		this.ejectorCursor = r.ReadInt32();
		this.ejectorRecycleCursor = r.ReadInt32();
		for(int i = 1; i < this.ejectorCursor; i++) {
			this.ejectorPool[i].Import(r);
		}
		for(int i = 0; i < this.ejectorRecycleCursor; i++) {
			this.ejectorRecycle[i] = r.ReadInt32();
		}
		num = r.ReadInt32();
		this.SetSiloCapacity(num);
		this.siloCursor = r.ReadInt32();
		this.siloRecycleCursor = r.ReadInt32();
		for(int i = 1; i < this.siloCursor; i++) {
			this.siloPool[i].Import(r);
		}
		for(int i = 0; i < this.siloRecycleCursor; i++) {
			this.siloRecycle[i] = r.ReadInt32();
		}
		num = r.ReadInt32();
		this.SetLabCapacity(num);
		this.labCursor = r.ReadInt32();
		this.labRecycleCursor = r.ReadInt32();
		for(int i = 1; i < this.labCursor; i++) {
			this.labPool[i].Import(r);
		}
		for(int i = 0; i < this.labRecycleCursor; i++) {
			this.labRecycle[i] = r.ReadInt32();
		}
	}
	/// <summary>
	/// Swaps in a new pool of newCapacity and copies the old entries. The recycle stack is
	/// reallocated empty instead of copied. Growth from NewMinerComponent only happens on the
	/// branch where the stack is empty, so nothing is lost there, and Import refills the stack
	/// right after.
	/// </summary>
	private void SetMinerCapacity(int newCapacity)
	{
		MinerComponent[] oldBuffer = this.minerPool;
		this.minerPool = new MinerComponent[newCapacity];
		this.minerRecycle = new int[newCapacity];
		// Copy length is the smaller of the old and new capacities, so a shrink truncates instead
		// of overflowing. On the first call the old pool is null and nothing is copied.
		if(oldBuffer != null) Array.Copy(oldBuffer, this.minerPool, (newCapacity > this.minerCapacity) ? this.minerCapacity : newCapacity);
		this.minerCapacity = newCapacity;
	}
	/// <summary>
	/// Reuses the most recently freed id if there is one (last in, first out); otherwise it takes
	/// the cursor slot and advances the cursor. When the taken slot equals the capacity, the pool
	/// doubles first. For example, capacity 256 and cursor 256 give id 256, the pool grows to 512,
	/// and the writes below stay in range. The entity is linked back through
	/// entityPool[entityId].minerId.
	/// </summary>
	public int NewMinerComponent(int entityId, EMinerType type, int period)
	{
		int result = 0;
		if(this.minerRecycleCursor > 0) {
			result = this.minerRecycle[--this.minerRecycleCursor];
		} else {
			result = this.minerCursor++;
			if(result == this.minerCapacity) {
				this.SetMinerCapacity(this.minerCapacity * 2);
			}
		}
		this.minerPool[result].id = result;
		this.minerPool[result].entityId = entityId;
		this.minerPool[result].period = period;
		this.minerPool[result].time = 0;
		this.minerPool[result].speed = 10000;
		this.minerPool[result].type = type;
		// Seed mixes entity and planet ids. For example, entity 42 on planet 103 gives 42 +
		// 10300000 = 10300042, so equal entity ids on different planets start from different
		// values.
		this.minerPool[result].seed = (uint)(entityId + this.planet.id * 100000);
		this.factory.entityPool[entityId].minerId = result;
		return result;
	}
	/// <summary>
	/// A slot whose id is already 0 is free, so a second remove returns early instead of pushing
	/// the same id onto the recycle stack twice. Before the slot is cleared, the display of each
	/// mined vein is refreshed with 0 for this entity.
	/// </summary>
	public void RemoveMinerComponent(int id)
	{
		if(this.minerPool[id].id == 0) {
			return;
		}
		for(int i = 0; i < this.minerPool[id].veinCount; i++) {
			this.factory.RefreshVeinMiningDisplay(this.minerPool[id].veins[i], 0, this.minerPool[id].entityId);
		}
		this.minerPool[id].id = 0;
		this.minerPool[id].entityId = 0;
		this.minerPool[id].SetEmpty();
		// The freed id is pushed onto the recycle stack. The cursor is not lowered, so the tick
		// loops still reach this slot and skip it through the id check.
		this.minerRecycle[this.minerRecycleCursor++] = id;
	}
	/// <summary>
	/// Same grow-and-copy scheme as SetMinerCapacity, applied to the inserter pool and its recycle
	/// stack.
	/// </summary>
	private void SetInserterCapacity(int newCapacity)
	{
		InserterComponent[] oldBuffer = this.inserterPool;
		this.inserterPool = new InserterComponent[newCapacity];
		this.inserterRecycle = new int[newCapacity];
		if(oldBuffer != null) Array.Copy(oldBuffer, this.inserterPool, (newCapacity > this.inserterCapacity) ? this.inserterCapacity : newCapacity);
		this.inserterCapacity = newCapacity;
	}
	/// <summary>
	/// Same allocation scheme as miners. The entity sign shows the filter item, with iconType 1
	/// when a filter is set (filter &gt; 0) and 0 otherwise. The hand starts empty (no item, stack
	/// count 0), and stackSize takes maxStackCount.
	/// </summary>
	public int NewInserterComponent(int entityId, int stt, int delay, int filter, bool canStack, int maxStackCount)
	{
		int result = 0;
		if(this.inserterRecycleCursor > 0) {
			result = this.inserterRecycle[--this.inserterRecycleCursor];
		} else {
			result = this.inserterCursor++;
			if(result == this.inserterCapacity) {
				this.SetInserterCapacity(this.inserterCapacity * 2);
			}
		}
		this.inserterPool[result].id = result;
		this.inserterPool[result].entityId = entityId;
		this.inserterPool[result].speed = 10000;
		this.inserterPool[result].time = 0;
		this.inserterPool[result].stt = stt;
		this.inserterPool[result].canStack = canStack;
		this.inserterPool[result].delay = delay;
		this.inserterPool[result].filter = filter;
		this.inserterPool[result].itemId = 0;
		this.inserterPool[result].stackCount = 0;
		this.inserterPool[result].stackSize = maxStackCount;
		this.inserterPool[result].rot2 = Quaternion.identity;
		this.factory.entitySignPool[entityId].iconId0 = (uint)filter;
		this.factory.entitySignPool[entityId].iconType = (uint)((filter > 0) ? 1 : 0);
		this.factory.entityPool[entityId].inserterId = result;
		return result;
	}
	/// <summary>
	/// Same double-remove guard and recycle push as miners; inserters have no vein display to
	/// refresh.
	/// </summary>
	public void RemoveInserterComponent(int id)
	{
		if(this.inserterPool[id].id == 0) {
			return;
		}
		this.inserterPool[id].id = 0;
		this.inserterPool[id].entityId = 0;
		this.inserterPool[id].SetEmpty();
		this.inserterRecycle[this.inserterRecycleCursor++] = id;
	}
	private void SetAssemblerCapacity(int newCapacity)
	{
		AssemblerComponent[] oldBuffer = this.assemblerPool;
		this.assemblerPool = new AssemblerComponent[newCapacity];
		this.assemblerRecycle = new int[newCapacity];
		if(oldBuffer != null) Array.Copy(oldBuffer, this.assemblerPool, (newCapacity > this.assemblerCapacity) ? this.assemblerCapacity : newCapacity);
		this.assemblerCapacity = newCapacity;
	}
	/// <summary>
	/// Same allocation scheme; only id, entity, speed and time are written. The recipe and its
	/// buffers keep whatever the slot held, which for a recycled slot is what SetEmpty left in it.
	/// </summary>
	public int NewAssemblerComponent(int entityId, int speed)
	{
		int result = 0;
		if(this.assemblerRecycleCursor > 0) {
			result = this.assemblerRecycle[--this.assemblerRecycleCursor];
		} else {
			result = this.assemblerCursor++;
			if(result == this.assemblerCapacity) {
				this.SetAssemblerCapacity(this.assemblerCapacity * 2);
			}
		}
		this.assemblerPool[result].id = result;
		this.assemblerPool[result].entityId = entityId;
		this.assemblerPool[result].speed = speed;
		this.assemblerPool[result].time = 0;
		this.factory.entityPool[entityId].assemblerId = result;
		return result;
	}
	public void RemoveAssemblerComponent(int id)
	{
		if(this.assemblerPool[id].id == 0) {
			return;
		}
		this.assemblerPool[id].id = 0;
		this.assemblerPool[id].entityId = 0;
		this.assemblerPool[id].SetEmpty();
		this.assemblerRecycle[this.assemblerRecycleCursor++] = id;
	}
	private void SetFractionateCapacity(int newCapacity)
	{
		FractionateComponent[] oldBuffer = this.fractionatePool;
		this.fractionatePool = new FractionateComponent[newCapacity];
		this.fractionateRecycle = new int[newCapacity];
		if(oldBuffer != null) Array.Copy(oldBuffer, this.fractionatePool, (newCapacity > this.fractionateCapacity) ? this.fractionateCapacity : newCapacity);
		this.fractionateCapacity = newCapacity;
	}
	/// <summary>
	/// Same allocation scheme. It resets belts, directions, counters, progress and flags, and takes
	/// the three buffer limits from the prefab. The seed uses the same entity + planet * 100000
	/// formula as miners.
	/// </summary>
	public int NewFractionateComponent(int entityId, PrefabDesc desc)
	{
		int result = 0;
		if(this.fractionateRecycleCursor > 0) {
			result = this.fractionateRecycle[--this.fractionateRecycleCursor];
		} else {
			result = this.fractionateCursor++;
			if(result == this.fractionateCapacity) {
				this.SetFractionateCapacity(this.fractionateCapacity * 2);
			}
		}
		this.fractionatePool[result].id = result;
		this.fractionatePool[result].entityId = entityId;
		this.fractionatePool[result].belt0 = 0;
		this.fractionatePool[result].belt1 = 0;
		this.fractionatePool[result].belt2 = 0;
		this.fractionatePool[result].isOutput0 = false;
		this.fractionatePool[result].isOutput1 = false;
		this.fractionatePool[result].isOutput2 = false;
		this.fractionatePool[result].isWorking = false;
		this.fractionatePool[result].produceProb = 0f;
		this.fractionatePool[result].need = 0;
		this.fractionatePool[result].product = 0;
		this.fractionatePool[result].needCurrCount = 0;
		this.fractionatePool[result].productCurrCount = 0;
		this.fractionatePool[result].oriProductCurrCount = 0;
		this.fractionatePool[result].progress = 0;
		this.fractionatePool[result].needMaxCount = desc.fracNeedMaxCnt;
		this.fractionatePool[result].productMaxCount = desc.fracProductMaxCnt;
		this.fractionatePool[result].oriProductMaxCount = desc.fracOriProductMaxCnt;
		this.fractionatePool[result].isWorking = false;
		this.fractionatePool[result].isRand = false;
		this.fractionatePool[result].fractionateSuccess = false;
		this.fractionatePool[result].seed = (uint)(entityId + this.planet.id * 100000);
		this.factory.entityPool[entityId].fractionateId = result;
		return result;
	}
	public void RemoveFractionateComponent(int id)
	{
		if(this.fractionatePool[id].id == 0) {
			return;
		}
		this.fractionatePool[id].id = 0;
		this.fractionatePool[id].entityId = 0;
		this.fractionatePool[id].SetEmpty();
		this.fractionateRecycle[this.fractionateRecycleCursor++] = id;
	}
	private void SetEjectorCapacity(int newCapacity)
	{
		EjectorComponent[] oldBuffer = this.ejectorPool;
		this.ejectorPool = new EjectorComponent[newCapacity];
		this.ejectorRecycle = new int[newCapacity];
		if(oldBuffer != null) Array.Copy(oldBuffer, this.ejectorPool, (newCapacity > this.ejectorCapacity) ? this.ejectorCapacity : newCapacity);
		this.ejectorCapacity = newCapacity;
	}
	/// <summary>
	/// Same allocation scheme. Charge and cooldown frame counts from the prefab are scaled by
	/// 10000; for example, 20 frames becomes 200000. localPosN and localAlt split the entity
	/// position into its unit direction and its distance from the local origin.
	/// </summary>
	public int NewEjectorComponent(int entityId, PrefabDesc desc)
	{
		int result = 0;
		if(this.ejectorRecycleCursor > 0) {
			result = this.ejectorRecycle[--this.ejectorRecycleCursor];
		} else {
			result = this.ejectorCursor++;
			if(result == this.ejectorCapacity) {
				this.SetEjectorCapacity(this.ejectorCapacity * 2);
			}
		}
		this.ejectorPool[result].id = result;
		this.ejectorPool[result].entityId = entityId;
		this.ejectorPool[result].planetId = this.planet.id;
		this.ejectorPool[result].pivotY = desc.ejectorPivotY;
		this.ejectorPool[result].muzzleY = desc.ejectorMuzzleY;
		this.ejectorPool[result].chargeSpend = desc.ejectorChargeFrame * 10000;
		this.ejectorPool[result].coldSpend = desc.ejectorColdFrame * 10000;
		this.ejectorPool[result].bulletId = desc.ejectorBulletId;
		this.ejectorPool[result].localPosN = this.factory.entityPool[entityId].pos.normalized;
		this.ejectorPool[result].localAlt = this.factory.entityPool[entityId].pos.magnitude;
		this.ejectorPool[result].localRot = this.factory.entityPool[entityId].rot;
		this.ejectorPool[result].localDir = Vector3.forward;
		this.ejectorPool[result].direction = 0;
		this.ejectorPool[result].time = 0;
		this.factory.entityPool[entityId].ejectorId = result;
		return result;
	}
	public void RemoveEjectorComponent(int id)
	{
		if(this.ejectorPool[id].id == 0) {
			return;
		}
		this.ejectorPool[id].id = 0;
		this.ejectorPool[id].entityId = 0;
		this.ejectorPool[id].SetEmpty();
		this.ejectorRecycle[this.ejectorRecycleCursor++] = id;
	}
	private void SetSiloCapacity(int newCapacity)
	{
		SiloComponent[] oldBuffer = this.siloPool;
		this.siloPool = new SiloComponent[newCapacity];
		this.siloRecycle = new int[newCapacity];
		if(oldBuffer != null) Array.Copy(oldBuffer, this.siloPool, (newCapacity > this.siloCapacity) ? this.siloCapacity : newCapacity);
		this.siloCapacity = newCapacity;
	}
	/// <summary>
	/// Same allocation scheme as ejectors. Charge and cooldown frames are scaled by 10000, and the
	/// raw local position and rotation are kept, with the auto index, direction and time starting
	/// at 0.
	/// </summary>
	public int NewSiloComponent(int entityId, PrefabDesc desc)
	{
		int result = 0;
		if(this.siloRecycleCursor > 0) {
			result = this.siloRecycle[--this.siloRecycleCursor];
		} else {
			result = this.siloCursor++;
			if(result == this.siloCapacity) {
				this.SetSiloCapacity(this.siloCapacity * 2);
			}
		}
		this.siloPool[result].id = result;
		this.siloPool[result].entityId = entityId;
		this.siloPool[result].planetId = this.planet.id;
		this.siloPool[result].chargeSpend = desc.siloChargeFrame * 10000;
		this.siloPool[result].coldSpend = desc.siloColdFrame * 10000;
		this.siloPool[result].bulletId = desc.siloBulletId;
		this.siloPool[result].localPos = this.factory.entityPool[entityId].pos;
		this.siloPool[result].localRot = this.factory.entityPool[entityId].rot;
		this.siloPool[result].autoIndex = 0;
		this.siloPool[result].direction = 0;
		this.siloPool[result].time = 0;
		this.factory.entityPool[entityId].siloId = result;
		return result;
	}
	public void RemoveSiloComponent(int id)
	{
		if(this.siloPool[id].id == 0) {
			return;
		}
		this.siloPool[id].id = 0;
		this.siloPool[id].entityId = 0;
		this.siloPool[id].SetEmpty();
		this.siloRecycle[this.siloRecycleCursor++] = id;
	}
	private void SetLabCapacity(int newCapacity)
	{
		LabComponent[] oldBuffer = this.labPool;
		this.labPool = new LabComponent[newCapacity];
		this.labRecycle = new int[newCapacity];
		if(oldBuffer != null) Array.Copy(oldBuffer, this.labPool, (newCapacity > this.labCapacity) ? this.labCapacity : newCapacity);
		this.labCapacity = newCapacity;
	}
	/// <summary>
	/// Same allocation scheme; only id, entity and time are set. Research mode, recipe and tech are
	/// left to SetFunction, as FindLabFunctionsForBuild calls it.
	/// </summary>
	public int NewLabComponent(int entityId)
	{
		int result = 0;
		if(this.labRecycleCursor > 0) {
			result = this.labRecycle[--this.labRecycleCursor];
		} else {
			result = this.labCursor++;
			if(result == this.labCapacity) {
				this.SetLabCapacity(this.labCapacity * 2);
			}
		}
		this.labPool[result].id = result;
		this.labPool[result].entityId = entityId;
		this.labPool[result].time = 0;
		this.factory.entityPool[entityId].labId = result;
		return result;
	}
	public void RemoveLabComponent(int id)
	{
		if(this.labPool[id].id == 0) {
			return;
		}
		this.labPool[id].id = 0;
		this.labPool[id].entityId = 0;
		this.labPool[id].SetEmpty();
		this.labRecycle[this.labRecycleCursor++] = id;
	}
	/// <summary>
	/// Visits every live slot (id equal to its index) of each pool and lets it write its state into
	/// the power system's consumer pool; inserters come last. Freed slots hold id 0 and are
	/// skipped, and slot 0 is never visited.
	/// </summary>
	public void GameTickBeforePower(long time, bool isActive)
	{
		PowerConsumerComponent[] pcPool = this.factory.powerSystem.consumerPool;
		for(int i = 1; i < this.minerCursor; i++) {
			if(this.minerPool[i].id == i) {
				this.minerPool[i].SetPCState(pcPool);
			}
		}
		for(int i = 1; i < this.assemblerCursor; i++) {
			if(this.assemblerPool[i].id == i) {
				this.assemblerPool[i].SetPCState(pcPool);
			}
		}
		for(int i = 1; i < this.fractionateCursor; i++) {
			if(this.fractionatePool[i].id == i) {
				this.fractionatePool[i].SetPCState(pcPool);
			}
		}
		for(int i = 1; i < this.ejectorCursor; i++) {
			if(this.ejectorPool[i].id == i) {
				this.ejectorPool[i].SetPCState(pcPool);
			}
		}
		for(int i = 1; i < this.siloCursor; i++) {
			if(this.siloPool[i].id == i) {
				this.siloPool[i].SetPCState(pcPool);
			}
		}
		for(int i = 1; i < this.labCursor; i++) {
			if(this.labPool[i].id == i) {
				this.labPool[i].SetPCState(pcPool);
			}
		}
		for(int i = 1; i < this.inserterCursor; i++) {
			if(this.inserterPool[i].id == i) {
				this.inserterPool[i].SetPCState(pcPool);
			}
		}
	}
	/// <summary>
	/// Advances miners, assemblers, fractionators, ejectors, silos and labs by one step, in that
	/// order. Each machine is scaled by the served fraction of its power network, found as
	/// networkServes[consumerPool[pcId].networkId]. Machines add to the factory's product and
	/// consume registers and publish their needs, animation and sign state.
	/// </summary>
	public void GameTick(long time, bool isActive)
	{
		GameHistoryData history = GameMain.history;
		GameStatData statistics = GameMain.statistics;
		FactoryProductionStat factoryProductionStat = statistics.production.factoryStatPool[this.factory.index];
		int[] productRegister = factoryProductionStat.productRegister;
		int[] consumeRegister = factoryProductionStat.consumeRegister;
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		VeinData[] veinPool = this.factory.veinPool;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		SignData[] entitySignPool = this.factory.entitySignPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		// Fixed step of 1/60 second. The animation advance is dt times the power fraction, so a
		// network served at 0.5 animates at half speed.
		float dt = 0.016666668f;
		AstroPose[] starPoseBuffer = null;
		float miningCostRate = history.miningCostRate;
		float miningSpeedScale = history.miningSpeedScale;
		for(int i = 1; i < this.minerCursor; i++) {
			if(this.minerPool[i].id == i) {
				int entityId = this.minerPool[i].entityId;
				float num2 = networkServes[(int)consumerPool[this.minerPool[i].pcId].networkId];
				uint num3 = this.minerPool[i].InternalUpdate(this.factory, veinPool, num2, miningCostRate, miningSpeedScale, productRegister);
				entityAnimPool[entityId].Step(num3, dt * (float)num2);
				entityAnimPool[entityId].power = num2;
				// Sign types 1 to 3 are left unchanged; only 0 or values above 3 are recomputed
				// here. The same rule applies to every machine kind below.
				if(entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U) {
					// 7 when the smallest remaining vein amount is under 1000 and 0 otherwise, so
					// 999 gives 7 and 1000 gives 0.
					entitySignPool[entityId].signType = (uint)((this.minerPool[i].minimumVeinAmount < 1000) ? 7 : 0);
				}
				entitySignPool[entityId].count0 = this.minerPool[i].minimumVeinAmount;
			}
		}
		for(int i = 1; i < this.assemblerCursor; i++) {
			if(this.assemblerPool[i].id == i) {
				int entityId = this.assemblerPool[i].entityId;
				uint num3 = 0U;
				float num2 = networkServes[(int)consumerPool[this.assemblerPool[i].pcId].networkId];
				// Assemblers without a recipe skip both updates and report state 0.
				if(this.assemblerPool[i].recipeId != 0) {
					this.assemblerPool[i].UpdateNeeds();
					num3 = this.assemblerPool[i].InternalUpdate(num2, productRegister, consumeRegister);
				}
				entityAnimPool[entityId].Step(num3, dt * (float)num2);
				entityAnimPool[entityId].power = num2;
				// Publishes the needs array by reference in entityNeeds, which GameTickInserters
				// passes to every inserter.
				entityNeeds[entityId] = this.assemblerPool[i].needs;
				if(entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U) {
					// 4 when there is no recipe, 0 while the update returns non-zero, and 6
					// otherwise.
					entitySignPool[entityId].signType = (uint)((this.assemblerPool[i].recipeId == 0) ? 4 : ((num3 > 0U) ? 0 : 6));
				}
			}
		}
		for(int i = 1; i < this.fractionateCursor; i++) {
			if(this.fractionatePool[i].id == i) {
				int entityId = this.fractionatePool[i].entityId;
				float num2 = networkServes[(int)consumerPool[this.fractionatePool[i].pcId].networkId];
				uint num3 = this.fractionatePool[i].InternalUpdate(this.factory, num2, entitySignPool, productRegister, consumeRegister);
				// Animation time grows with the square root of the buffered input; for example, 40
				// items gives sqrt(1.0) = 1.
				entityAnimPool[entityId].time = Mathf.Sqrt((float)this.fractionatePool[i].needCurrCount * 0.025f);
				entityAnimPool[entityId].state = num3;
				entityAnimPool[entityId].power = num2;
			}
		}
		// Slot 0 is reserved, so cursor minus recycle count minus 1 is the number of live
		// ejectors; for example, cursor 3 with one freed id leaves 1 live. Only then is the star's
		// sphere requested and star poses fetched; otherwise starPoseBuffer stays null.
		if(this.ejectorCursor - this.ejectorRecycleCursor > 1) {
			this.factory.gameData.CreateDysonSphere(this.planet.star.index);
			starPoseBuffer = this.planet.galaxy.astroPoses;
		}
		// swarm stays null when the factory has no sphere, and is passed as null to every ejector.
		DysonSwarm swarm = null;
		if(this.factory.dysonSphere != null) {
			swarm = this.factory.dysonSphere.swarm;
		}
		for(int i = 1; i < this.ejectorCursor; i++) {
			if(this.ejectorPool[i].id == i) {
				int entityId = this.ejectorPool[i].entityId;
				uint num3 = 0U;
				float num2 = networkServes[(int)consumerPool[this.ejectorPool[i].pcId].networkId];
				num3 = this.ejectorPool[i].InternalUpdate(num2, swarm, starPoseBuffer, entityAnimPool, consumeRegister);
				entityAnimPool[entityId].state = num3;
				entityNeeds[entityId] = this.ejectorPool[i].needs;
				if(entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U) {
					entitySignPool[entityId].signType = (uint)((this.ejectorPool[i].orbitId > 0) ? 0 : 5);
				}
			}
		}
		// Same live-count test as for ejectors, done separately so that a planet with silos alone
		// also gets the sphere and star poses.
		if(this.siloCursor - this.siloRecycleCursor > 1) {
			this.factory.gameData.CreateDysonSphere(this.planet.star.index);
			starPoseBuffer = this.planet.galaxy.astroPoses;
		}
		DysonSphere dysonSphere = this.factory.dysonSphere;
		// flag sets the silo sign: 0 when the sphere has at least one auto node, else 9.
		bool flag = dysonSphere != null && dysonSphere.autoNodeCount > 0;
		for(int i = 1; i < this.siloCursor; i++) {
			if(this.siloPool[i].id == i) {
				int entityId = this.siloPool[i].entityId;
				uint num3 = 0U;
				float num2 = networkServes[(int)consumerPool[this.siloPool[i].pcId].networkId];
				num3 = this.siloPool[i].InternalUpdate(num2, dysonSphere, entityAnimPool, consumeRegister);
				entityAnimPool[entityId].state = num3;
				entityNeeds[entityId] = this.siloPool[i].needs;
				if(entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U) {
					entitySignPool[entityId].signType = (uint)(flag ? 0 : 9);
				}
			}
		}
		// The research state is taken only when the current tech exists, is a lab tech and has an
		// entry in techStates. Otherwise currentTech becomes 0, and research-mode labs update
		// their needs without advancing any tech.
		int currentTech = history.currentTech;
		TechProto techProto = LDB.techs.Select(currentTech);
		TechState ts; ts = new TechState();
		bool hasTechState = false;
		float techSpeed = history.techSpeed;
		int techHashedThisFrame = statistics.techHashedThisFrame;
		long universeMatrixPointUploaded = history.universeMatrixPointUploaded;
		long hashRegister = factoryProductionStat.hashRegister;
		if(currentTech > 0 && techProto != null && techProto.IsLabTech && GameMain.history.techStates.ContainsKey(currentTech)) {
			ts = history.techStates[currentTech];
			hasTechState = true;
		}
		if(!hasTechState) {
			currentTech = 0;
		}
		// Builds a bit mask of the matrix items the tech needs, by offset from matrixIds[0].
		// Offsets 0 to 4 set bits 0 to 4; offset 5 sets the mask to 32 and stops. For example,
		// items at offsets 0 and 2 give 1 | 4 = 5. The mask is clamped to 0..32 and indexes
		// techShaderStates; that value plus 0.2 becomes the working glow.
		int techMask = 0;
		if(hasTechState) {
			for(int j = 0; j < techProto.Items.Length; j++) {
				int num4 = techProto.Items[j] - LabComponent.matrixIds[0];
				if(num4 >= 0 && num4 < 5) {
					techMask |= 1 << num4;
				} else if(num4 == 5) {
					techMask = 32;
					break;
				}
			}
		}
		if(techMask > 32) {
			techMask = 32;
		}
		if(techMask < 0) {
			techMask = 0;
		}
		float fluxColor = LabComponent.techShaderStates[techMask] + 0.2f;
		// When the researched tech changes, including a change to 0, every research-mode lab is
		// re-pointed at it before this tick's updates run.
		if(this.researchTechId != currentTech) {
			this.researchTechId = currentTech;
			for(int i = 1; i < this.labCursor; i++) {
				if(this.labPool[i].id == i && this.labPool[i].researchMode) {
					this.labPool[i].SetFunction(true, 0, this.researchTechId, entitySignPool);
				}
			}
		}
		// ts and the local hash and upload counters are passed by ref to every lab in turn, so
		// each lab adds to what earlier labs did this tick. They are written back to history,
		// statistics and the production stat once, after the loop.
		for(int i = 1; i < this.labCursor; i++) {
			if(this.labPool[i].id == i) {
				int entityId = this.labPool[i].entityId;
				uint num3 = 0U;
				float num2 = networkServes[(int)consumerPool[this.labPool[i].pcId].networkId];
				if(this.labPool[i].researchMode) {
					this.labPool[i].UpdateNeedsResearch();
					if(hasTechState) {
						// Level before this lab's update. It is used to detect a level gain and is
						// passed to UnlockTechFunction and NotifyTechUnlock.
						int curLevel = ts.curLevel;
						num3 = this.labPool[i].InternalUpdateResearch(num2, techSpeed, consumeRegister, ref ts, ref techHashedThisFrame, ref universeMatrixPointUploaded, ref hashRegister);
						entityAnimPool[entityId].working_length = ((num3 > 0U) ? fluxColor : 0f);
						entityAnimPool[entityId].prepare_length = 1f;
						// On completion the state is stored, recipes, functions and item awards
						// are applied, and the tech is announced and dequeued. Clearing
						// hasTechState stops later labs this tick from researching further.
						if(ts.unlocked) {
							history.techStates[this.researchTechId] = ts;
							for(int j = 0; j < techProto.UnlockRecipes.Length; j++) {
								history.UnlockRecipe(techProto.UnlockRecipes[j]);
							}
							for(int j = 0; j < techProto.UnlockFunctions.Length; j++) {
								history.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], curLevel);
							}
							for(int j = 0; j < techProto.AddItems.Length; j++) {
								history.GainTechAwards(techProto.AddItems[j], techProto.AddItemCounts[j]);
							}
							history.NotifyTechUnlock(this.researchTechId, curLevel);
							history.DequeueTech();
							hasTechState = false;
						}
						// A level gain (curLevel above the value saved before the update) stores
						// the state and applies functions and awards, without recipes, then
						// notifies and dequeues.
						if(ts.curLevel > curLevel) {
							history.techStates[this.researchTechId] = ts;
							for(int j = 0; j < techProto.UnlockFunctions.Length; j++) {
								history.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], curLevel);
							}
							for(int j = 0; j < techProto.AddItems.Length; j++) {
								history.GainTechAwards(techProto.AddItems[j], techProto.AddItemCounts[j]);
							}
							history.NotifyTechUnlock(this.researchTechId, curLevel);
							history.DequeueTech();
							hasTechState = false;
						}
					}
				} else if(this.labPool[i].recipeId > 0) {
					this.labPool[i].UpdateNeedsAssemble();
					num3 = this.labPool[i].InternalUpdateAssemble(num2, productRegister, consumeRegister);
					entityAnimPool[entityId].working_length = LabComponent.matrixShaderStates[(int)num3];
					entityAnimPool[entityId].prepare_length = 0f;
				}
				entityAnimPool[entityId].power = num2;
				entityAnimPool[entityId].Step01(num3, dt);
				entityNeeds[entityId] = this.labPool[i].needs;
				// Research labs show 0 while working and 6 otherwise. Assemble labs show 4 without
				// a recipe, 0 while working and 6 otherwise.
				if(entitySignPool[entityId].signType == 0U || entitySignPool[entityId].signType > 3U) {
					entitySignPool[entityId].signType = (uint)(this.labPool[i].researchMode ? ((num3 > 0U) ? 0 : 6) : ((this.labPool[i].recipeId == 0) ? 4 : ((num3 > 0U) ? 0 : 6)));
				}
			}
		}
		history.techStates[this.researchTechId] = ts;
		statistics.techHashedThisFrame = techHashedThisFrame;
		history.universeMatrixPointUploaded = universeMatrixPointUploaded;
		factoryProductionStat.hashRegister = hashRegister;
		// Runs as a separate pass after every lab has updated: each live lab with a next lab
		// passes output on through UpdateOutputToNext.
		for(int i = 1; i < this.labCursor; i++) {
			if(this.labPool[i].id == i && this.labPool[i].nextLabId > 0) {
				this.labPool[i].UpdateOutputToNext(this.labPool);
			}
		}
	}
	/// <summary>
	/// Runs each live inserter once per tick with the power fraction of its network, the published
	/// entityNeeds and the animation pool.
	/// </summary>
	public void GameTickInserters(long time, bool isActive)
	{
		PowerSystem powerSystem = this.factory.powerSystem;
		float[] networkServes = powerSystem.networkServes;
		AnimData[] entityAnimPool = this.factory.entityAnimPool;
		int[][] entityNeeds = this.factory.entityNeeds;
		PowerConsumerComponent[] consumerPool = powerSystem.consumerPool;
		EntityData[] entityPool = this.factory.entityPool;
		BeltComponent[] beltPool = this.factory.cargoTraffic.beltPool;
		int inserterStackCount = GameMain.history.inserterStackCount;
		// Global stack upgrade. When the history stack count is above 1, stackable inserters get
		// delay 110000 and that stack size; at 1 they get delay 0. These values overwrite the
		// per-inserter ones from NewInserterComponent on every tick.
		int inserterStackDelay = (inserterStackCount > 1) ? 110000 : 0;
		// Offset correction against belts runs only on ticks that are multiples of 60, and only
		// when isActive is true.
		bool offsetCorreciton = (time % 60L == 0L) && isActive;
		for(int i = 1; i < this.inserterCursor; i++) {
			if(this.inserterPool[i].id == i) {
				if(offsetCorreciton) {
					this.inserterPool[i].InternalOffsetCorrection(entityPool, this.traffic, beltPool);
				}
				float num = networkServes[(int)consumerPool[this.inserterPool[i].pcId].networkId];
				if(this.inserterPool[i].canStack) {
					this.inserterPool[i].delay = inserterStackDelay;
					this.inserterPool[i].stackSize = inserterStackCount;
				}
				this.inserterPool[i].InternalUpdate(this.factory, entityNeeds, entityAnimPool, num);
			}
		}
	}
	/// <summary>
	/// Stores insertTarget only if it names a live entity, meaning its entityPool id matches; 0,
	/// negative or freed ids clear the target. A minerId of 0 or a freed miner leaves everything
	/// unchanged.
	/// </summary>
	public void SetMinerInsertTarget(int minerId, int insertTarget)
	{
		if(minerId != 0) {
			if(this.minerPool[minerId].id == minerId) {
				if(insertTarget > 0 && this.factory.entityPool[insertTarget].id == insertTarget) {
					this.minerPool[minerId].insertTarget = insertTarget;
				} else {
					this.minerPool[minerId].insertTarget = 0;
				}
			}
		}
	}
	/// <summary>
	/// Points an inserter at the entity it picks from. For a belt target the offset is clamped so
	/// the absolute path position stays within [4, pathLength - 6]. For example, pathLength 100,
	/// belt base 50 and offset 48 give 98; since 98 + 5 ≥ 100 it becomes 94, and the offset is
	/// stored as 44. The stored value is narrowed to short.
	/// </summary>
	public void SetInserterPickTarget(int inserterId, int pickTarget, int offset)
	{
		if(inserterId != 0) {
			if(this.inserterPool[inserterId].id == inserterId) {
				if(pickTarget > 0 && this.factory.entityPool[pickTarget].id == pickTarget) {
					int num = this.factory.entityPool[pickTarget].beltId;
					if(num > 0) {
						CargoTraffic cargoTraffic = this.factory.cargoTraffic;
						CargoPath cargoPath = cargoTraffic.GetCargoPath(cargoTraffic.beltPool[num].segPathId);
						if(cargoPath != null) {
							// Absolute position of this belt on its cargo path: segment pivot
							// offset plus segment index.
							int num2 = cargoTraffic.beltPool[num].segPivotOffset + cargoTraffic.beltPool[num].segIndex;
							int num3 = num2 + offset;
							if(num3 < 4) {
								num3 = 4;
							}
							if(num3 + 5 >= cargoPath.pathLength) {
								num3 = cargoPath.pathLength - 5 - 1;
							}
							offset = num3 - num2;
						}
					}
					this.inserterPool[inserterId].pickTarget = pickTarget;
					this.inserterPool[inserterId].pickOffset = (short)offset;
					if(this.factory.entityPool[pickTarget].powerGenId > 0 && this.factory.entityPool[this.inserterPool[inserterId].insertTarget].powerGenId > 0) {
						this.inserterPool[inserterId].pickOffset = (short)this.factory.entityPool[this.inserterPool[inserterId].insertTarget].powerGenId;
					}
				} else {
					this.inserterPool[inserterId].pickTarget = 0;
					this.inserterPool[inserterId].pickOffset = 0;
				}
				// t1 is 0 for a belt target or no target and 1 for any other entity.
				if(this.factory.entityPool[pickTarget].beltId > 0 || pickTarget == 0) {
					this.inserterPool[inserterId].t1 = 0;
				} else {
					this.inserterPool[inserterId].t1 = 1;
				}
			}
		}
		// Runs whether or not anything was set above. When the inserter's entity has a model, it
		// is re-sent through gpuiManager.AlterModel with the entity's position and rotation.
		int entityId = this.inserterPool[inserterId].entityId;
		int modelId = this.factory.entityPool[entityId].modelId;
		int modelIndex = this.factory.entityPool[entityId].modelIndex;
		if(modelId > 0) {
			GameMain.gpuiManager.AlterModel(modelIndex, modelId, entityId, this.factory.entityPool[entityId].pos, this.factory.entityPool[entityId].rot, true);
		}
	}
	/// <summary>
	/// Drop-side mirror of SetInserterPickTarget, with the same belt clamping. careNeeds is true
	/// for assembler, lab, station, ejector or silo targets. When both ends are power generators,
	/// pickOffset takes the insert target's generator id.
	/// </summary>
	public void SetInserterInsertTarget(int inserterId, int insertTarget, int offset)
	{
		if(inserterId != 0) {
			if(this.inserterPool[inserterId].id == inserterId) {
				if(insertTarget > 0 && this.factory.entityPool[insertTarget].id == insertTarget) {
					int num = this.factory.entityPool[insertTarget].beltId;
					if(num > 0) {
						CargoTraffic cargoTraffic = this.factory.cargoTraffic;
						CargoPath cargoPath = cargoTraffic.GetCargoPath(cargoTraffic.beltPool[num].segPathId);
						if(cargoPath != null) {
							int num2 = cargoTraffic.beltPool[num].segPivotOffset + cargoTraffic.beltPool[num].segIndex;
							int num3 = num2 + offset;
							if(num3 < 4) {
								num3 = 4;
							}
							if(num3 + 5 >= cargoPath.pathLength) {
								num3 = cargoPath.pathLength - 5 - 1;
							}
							offset = num3 - num2;
						}
					}
					this.inserterPool[inserterId].insertTarget = insertTarget;
					this.inserterPool[inserterId].insertOffset = (short)offset;
					this.inserterPool[inserterId].careNeeds = (this.factory.entityPool[insertTarget].assemblerId > 0 || this.factory.entityPool[insertTarget].labId > 0 || this.factory.entityPool[insertTarget].stationId > 0 || this.factory.entityPool[insertTarget].ejectorId > 0 || this.factory.entityPool[insertTarget].siloId > 0);
					if(this.factory.entityPool[insertTarget].powerGenId > 0 && this.factory.entityPool[this.inserterPool[inserterId].pickTarget].powerGenId > 0) {
						this.inserterPool[inserterId].pickOffset = (short)this.factory.entityPool[insertTarget].powerGenId;
					}
				} else {
					this.inserterPool[inserterId].insertTarget = 0;
					this.inserterPool[inserterId].insertOffset = 0;
					this.inserterPool[inserterId].careNeeds = false;
					if(this.factory.entityPool[this.inserterPool[inserterId].pickTarget].powerGenId > 0) {
						this.inserterPool[inserterId].pickOffset = 0;
					}
				}
				// t2 follows the same rule as t1: 0 for a belt or no target, 1 otherwise.
				if(this.factory.entityPool[insertTarget].beltId > 0 || insertTarget == 0) {
					this.inserterPool[inserterId].t2 = 0;
				} else {
					this.inserterPool[inserterId].t2 = 1;
				}
			}
		}
		int entityId = this.inserterPool[inserterId].entityId;
		int modelId = this.factory.entityPool[entityId].modelId;
		int modelIndex = this.factory.entityPool[entityId].modelIndex;
		if(modelId > 0) {
			GameMain.gpuiManager.AlterModel(modelIndex, modelId, entityId, this.factory.entityPool[entityId].pos, this.factory.entityPool[entityId].rot, true);
		}
	}
	/// <summary>
	/// Slots outside 0..2 are ignored. fracId 0, a freed fractionator or beltId 0 leave everything
	/// unchanged, so this call never detaches a belt; DisconnectToFractionate does that.
	/// </summary>
	public void SetFractionateBelt(int fracId, int beltId, int slot, bool isOutput)
	{
		if(slot < 0 || slot > 2) {
			return;
		}
		if(fracId != 0 && this.fractionatePool[fracId].id == fracId && beltId != 0) {
			this.fractionatePool[fracId].AlterBelt(slot, beltId, isOutput);
		}
	}
	/// <summary>
	/// Each of the three slots is checked, so a belt attached to several slots is detached from all
	/// of them.
	/// </summary>
	public void DisconnectToFractionate(int fracId, int removingBeltId)
	{
		if(fracId == 0) return;
		if(this.fractionatePool[fracId].id != fracId) return;
		if(removingBeltId == 0) return;
		if(this.fractionatePool[fracId].belt0 == removingBeltId) {
			this.fractionatePool[fracId].AlterBelt(0, 0, false);
		}
		if(this.fractionatePool[fracId].belt1 == removingBeltId) {
			this.fractionatePool[fracId].AlterBelt(1, 0, false);
		}
		if(this.fractionatePool[fracId].belt2 == removingBeltId) {
			this.fractionatePool[fracId].AlterBelt(2, 0, false);
		}
		return;
	}
	/// <summary>
	/// Converts the target entity into its lab id. An entity without a lab yields 0, which is the
	/// same as clearing the link.
	/// </summary>
	public void SetLabNextTarget(int labId, int nextEntityId)
	{
		if(labId != 0) {
			if(this.labPool[labId].id == labId) {
				if(nextEntityId == 0) {
					this.labPool[labId].nextLabId = 0;
				} else {
					this.labPool[labId].nextLabId = this.factory.entityPool[nextEntityId].labId;
				}
			}
		}
	}
	/// <summary>
	/// Gives a newly built lab the function of a connected lab. It follows connection 14 entity by
	/// entity, then connection 15, and copies the first live lab that is researching (its tech) or
	/// has a recipe. The first match ends the search; a chain ends when the next entity is 0.
	/// </summary>
	public void FindLabFunctionsForBuild(int labId)
	{
		int entityId = this.labPool[labId].entityId;
		if(entityId == 0) return;
		int num, n;
		bool flag2;
		int num3 = entityId;
		int num2 = 0;
		do {
			this.factory.ReadObjectConn(num3, 14, out flag2, out num, out n);
			num3 = num;
			if(num3 > 0) {
				int labId2 = this.factory.entityPool[num3].labId;
				if(labId2 > 0 && this.labPool[labId2].id == labId2) {
					if(this.labPool[labId2].researchMode) {
						this.labPool[labId].SetFunction(true, 0, this.labPool[labId2].techId, this.factory.entitySignPool);
						return;
					}
					if(this.labPool[labId2].recipeId > 0) {
						this.labPool[labId].SetFunction(false, this.labPool[labId2].recipeId, 0, this.factory.entitySignPool);
						return;
					}
				}
			}
			if(num2 > 256) {
				break;
			}
		} while(num3 != 0);
		num3 = entityId;
		num2 = 0;
		do {
			this.factory.ReadObjectConn(num3, 15, out flag2, out num, out n);
			num3 = num;
			if(num3 > 0) {
				int labId3 = this.factory.entityPool[num3].labId;
				if(labId3 > 0 && this.labPool[labId3].id == labId3) {
					if(this.labPool[labId3].researchMode) {
						this.labPool[labId].SetFunction(true, 0, this.labPool[labId3].techId, this.factory.entitySignPool);
						return;
					}
					if(this.labPool[labId3].recipeId > 0) {
						this.labPool[labId].SetFunction(false, this.labPool[labId3].recipeId, 0, this.factory.entitySignPool);
						return;
					}
				}
			}
			if(num2 > 256) {
				break;
			}
		} while(num3 != 0);
	}
	/// <summary>
	/// Pushes this lab's function to every live lab along both connection chains. A lab that
	/// differs in mode, tech or recipe, or that has any function while this lab is idle, first goes
	/// through TakeBackItems_Lab, which returns its items and resets it, and is then given the new
	/// function. Labs that already match are left untouched.
	/// </summary>
	public void SyncLabFunctions(StorageComponent package, int labId)
	{
		int entityId = this.labPool[labId].entityId;
		if(entityId == 0) return;
		int num, n;
		bool flag2;
		int num3 = entityId;
		int num2 = 0;
		do {
			this.factory.ReadObjectConn(num3, 14, out flag2, out num, out n);
			num3 = num;
			if(num3 > 0) {
				int labId2 = this.factory.entityPool[num3].labId;
				if(labId2 > 0 && this.labPool[labId2].id == labId2) {
					if(this.labPool[labId].researchMode) {
						if(this.labPool[labId2].researchMode != this.labPool[labId].researchMode
						   || this.labPool[labId2].techId != this.labPool[labId].techId) {
							this.TakeBackItems_Lab(package, labId2);
							this.labPool[labId2].SetFunction(true, 0, this.labPool[labId].techId, this.factory.entitySignPool);
						}
					} else if(this.labPool[labId].recipeId > 0) {
						if(this.labPool[labId2].researchMode != this.labPool[labId].researchMode
						   || this.labPool[labId2].recipeId != this.labPool[labId].recipeId) {
							this.TakeBackItems_Lab(package, labId2);
							this.labPool[labId2].SetFunction(false, this.labPool[labId].recipeId, 0, this.factory.entitySignPool);
						}
					} else {
						if(this.labPool[labId2].researchMode
						   || this.labPool[labId2].recipeId != 0) {
							this.TakeBackItems_Lab(package, labId2);
							this.labPool[labId2].SetFunction(false, 0, 0, this.factory.entitySignPool);
						}
					}
				}
			}
			if(num2 > 256) {
				break;
			}
		} while(num3 != 0);
		num3 = entityId;
		num2 = 0;
		do {
			this.factory.ReadObjectConn(num3, 15, out flag2, out num, out n);
			num3 = num;
			if(num3 > 0) {
				int labId3 = this.factory.entityPool[num3].labId;
				if(labId3 > 0 && this.labPool[labId3].id == labId3) {
					if(this.labPool[labId].researchMode) {
						if(this.labPool[labId3].researchMode != this.labPool[labId].researchMode
						   || this.labPool[labId3].techId != this.labPool[labId].techId) {
							this.TakeBackItems_Lab(package, labId3);
							this.labPool[labId3].SetFunction(true, 0, this.labPool[labId].techId, this.factory.entitySignPool);
						}
					} else if(this.labPool[labId].recipeId > 0) {
						if(this.labPool[labId3].researchMode != this.labPool[labId].researchMode
						   || this.labPool[labId3].recipeId != this.labPool[labId].recipeId) {
							this.TakeBackItems_Lab(package, labId3);
							this.labPool[labId3].SetFunction(false, this.labPool[labId].recipeId, 0, this.factory.entitySignPool);
						}
					} else {
						if(this.labPool[labId3].researchMode
						   || this.labPool[labId3].recipeId != 0) {
							this.TakeBackItems_Lab(package, labId3);
							this.labPool[labId3].SetFunction(false, 0, 0, this.factory.entitySignPool);
						}
					}
				}
			}
			if(num2 > 256) {
				break;
			}
		} while(num3 != 0);
	}
	/// <summary>
	/// Returns the inserter's held stack to the package, shows the pickup notice, and empties the
	/// hand. Freed inserters or empty hands make no change.
	/// </summary>
	public void TakeBackItems_Inserter(StorageComponent playerPackage, int inserterId)
	{
		if(inserterId == 0) return;
		if(this.inserterPool[inserterId].id == inserterId
		   && this.inserterPool[inserterId].itemId > 0
		   && this.inserterPool[inserterId].stackCount > 0) {
			playerPackage.AddItemStacked(this.inserterPool[inserterId].itemId, this.inserterPool[inserterId].stackCount);
			UIItemup.Up(this.inserterPool[inserterId].itemId, this.inserterPool[inserterId].stackCount);
			this.inserterPool[inserterId].itemId = 0;
			this.inserterPool[inserterId].stackCount = 0;
		}
		return;
	}
	/// <summary>
	/// Returns the miner's buffered product to the package and empties the buffer. Freed miners or
	/// an empty buffer make no change.
	/// </summary>
	public void TakeBackItems_Miner(StorageComponent playerPackage, int minerId)
	{
		if(minerId == 0) return;
		if(this.minerPool[minerId].id == minerId
		   && this.minerPool[minerId].productId > 0
		   && this.minerPool[minerId].productCount > 0) {
			playerPackage.AddItemStacked(this.minerPool[minerId].productId, this.minerPool[minerId].productCount);
			UIItemup.Up(this.minerPool[minerId].productId, this.minerPool[minerId].productCount);
			this.minerPool[minerId].productId = 0;
			this.minerPool[minerId].productCount = 0;
		}
		return;
	}
	/// <summary>
	/// Returns an assembler's outputs, then its inputs, and clears its recipe. It reads from a copy
	/// of the slot; SetRecipe then acts on the pool entry itself. AddItemStacked returns how many
	/// items it accepted, and any shortfall shows a translated popup.
	/// </summary>
	public void TakeBackItems_Assembler(StorageComponent playerPackage, int asmId)
	{
		if(asmId == 0) return;
		if(this.assemblerPool[asmId].id == asmId) {
			AssemblerComponent assemblerComponent = this.assemblerPool[asmId];
			if(assemblerComponent.recipeId > 0) {
				for(int i = 0; i < assemblerComponent.products.Length; i++) {
					int num = assemblerComponent.products[i];
					int num2 = assemblerComponent.produced[i];
					if(num2 > 0) {
						int num3 = playerPackage.AddItemStacked(num, num2);
						UIItemup.Up(assemblerComponent.products[i], num3);
						if(num3 < num2) {
							UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
						}
					}
				}
				for(int i = 0; i < assemblerComponent.requires.Length; i++) {
					int num4 = assemblerComponent.requires[i];
					int num5 = assemblerComponent.served[i];
					// During a running cycle (replicating), one cycle's requireCounts is added to
					// served; for example, served 2 with 3 per cycle returns 5.
					if(assemblerComponent.replicating) {
						num5 += assemblerComponent.requireCounts[i];
					}
					if(num5 > 0) {
						int num6 = playerPackage.AddItemStacked(num4, num5);
						UIItemup.Up(assemblerComponent.requires[i], num6);
						if(num6 < num5) {
							UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
						}
					}
				}
				this.assemblerPool[asmId].SetRecipe(0, this.factory.entitySignPool);
			}
		}
		return;
	}
	/// <summary>
	/// Returns the buffered input count and the original-product count, both as the input item, and
	/// the product count as the product item. Each transfer shows the same shortfall popup when the
	/// package accepts less.
	/// </summary>
	public void TakeBackItems_Fractionate(StorageComponent playerPackage, int fracId)
	{
		if(fracId == 0) return;
		if(this.fractionatePool[fracId].id == fracId) {
			FractionateComponent fractionateComponent = this.fractionatePool[fracId];
			int num = fractionateComponent.need;
			int num2 = fractionateComponent.needCurrCount;
			if(num2 > 0) {
				int num3 = playerPackage.AddItemStacked(num, num2);
				UIItemup.Up(num, num3);
				if(num3 < num2) {
					UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
				}
			}
			num = fractionateComponent.need;
			num2 = fractionateComponent.oriProductCurrCount;
			if(num2 > 0) {
				int num4 = playerPackage.AddItemStacked(num, num2);
				UIItemup.Up(num, num4);
				if(num4 < num2) {
					UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
				}
			}
			num = fractionateComponent.product;
			num2 = fractionateComponent.productCurrCount;
			if(num2 > 0) {
				int num5 = playerPackage.AddItemStacked(num, num2);
				UIItemup.Up(num, num5);
				if(num5 < num2) {
					UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
				}
			}
		}
		return;
	}
	/// <summary>
	/// Returns the ejector's loaded bullets, using the prefab's bullet item id stored at creation.
	/// </summary>
	public void TakeBackItems_Ejector(StorageComponent playerPackage, int ejectorId)
	{
		if(ejectorId == 0) return;
		if(this.ejectorPool[ejectorId].id == ejectorId) {
			EjectorComponent ejectorComponent = this.ejectorPool[ejectorId];
			int num = ejectorComponent.bulletId;
			int num2 = ejectorComponent.bulletCount;
			if(num2 > 0) {
				int num3 = playerPackage.AddItemStacked(num, num2);
				UIItemup.Up(num, num3);
				if(num3 < num2) {
					UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
				}
			}
		}
		return;
	}
	/// <summary>
	/// Returns the silo's loaded bullets, using the bullet item id stored at creation.
	/// </summary>
	public void TakeBackItems_Silo(StorageComponent playerPackage, int siloId)
	{
		if(siloId == 0) return;
		if(this.siloPool[siloId].id == siloId) {
			SiloComponent siloPool = this.siloPool[siloId];
			int num = siloPool.bulletId;
			int num2 = siloPool.bulletCount;
			if(num2 > 0) {
				int num3 = playerPackage.AddItemStacked(num, num2);
				UIItemup.Up(num, num3);
				if(num3 < num2) {
					UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
				}
			}
		}
		return;
	}
	/// <summary>
	/// Returns recipe outputs and inputs as the assembler does, then research matrices, and always
	/// ends by setting the lab idle.
	/// </summary>
	public void TakeBackItems_Lab(StorageComponent playerPackage, int labId)
	{
		if(labId == 0) return;
		if(this.labPool[labId].id == labId) {
			LabComponent labComponent = this.labPool[labId];
			if(labComponent.recipeId > 0) {
				for(int i = 0; i < labComponent.products.Length; i++) {
					int num = labComponent.products[i];
					int num2 = labComponent.produced[i];
					if(num2 > 0) {
						int num3 = playerPackage.AddItemStacked(num, num2);
						UIItemup.Up(labComponent.products[i], num3);
						if(num3 < num2) {
							UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
						}
					}
				}
				for(int i = 0; i < labComponent.requires.Length; i++) {
					int num4 = labComponent.requires[i];
					int num5 = labComponent.served[i];
					if(labComponent.replicating) {
						num5 += labComponent.requireCounts[i];
					}
					if(num5 > 0) {
						int num6 = playerPackage.AddItemStacked(num4, num5);
						UIItemup.Up(labComponent.requires[i], num6);
						if(num6 < num5) {
							UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
						}
					}
				}
			}
			if(labComponent.researchMode) {
				if(labComponent.matrixServed != null) {
					for(int i = 0; i < labComponent.matrixServed.Length; i++) {
						// matrixServed is converted to whole items by dividing by 3600; for
						// example, 7300 gives 2, and the remainder of 100 is not returned.
						int num7 = (int)(labComponent.matrixServed[i] / 3600L);
						if(num7 > 0) {
							int num8 = playerPackage.AddItemStacked(LabComponent.matrixIds[i], num7);
							UIItemup.Up(LabComponent.matrixIds[i], num8);
							if(num8 < num7) {
								UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
							}
						}
					}
				}
			}
			// The lab ends idle: not researching, with no recipe and no tech.
			this.labPool[labId].SetFunction(false, 0, 0, this.factory.entitySignPool);
		}
		return;
	}
	/// <summary>
	/// Next never-used slot of each pool. Cursors start at 1 because slot 0 means no component, and
	/// they only grow, so loops run over 1..cursor-1 and skip freed slots by their id.
	/// </summary>
	public int minerCursor = 1;
	public int inserterCursor = 1;
	public int assemblerCursor = 1;
	public int fractionateCursor = 1;
	public int ejectorCursor = 1;
	public int siloCursor = 1;
	public int labCursor = 1;
	public PlanetData planet;
	public PlanetFactory factory; // shortcut
	public CargoTraffic traffic; // shortcut
	public FactoryStorage storage; // shortcut
	/// <summary>
	/// Tech that GameTick last pointed research-mode labs at, or 0 when no lab tech is active. It
	/// is compared every tick to detect a change.
	/// </summary>
	public int researchTechId;
	public MinerComponent[] minerPool;
	/// <summary>
	/// Length of minerPool and minerRecycle. It doubles when a fresh id reaches it.
	/// </summary>
	private int minerCapacity;
	/// <summary>
	/// Stack of freed miner ids, with the top at minerRecycleCursor - 1. NewMinerComponent pops
	/// from it and RemoveMinerComponent pushes onto it.
	/// </summary>
	private int[] minerRecycle;
	private int minerRecycleCursor;
	/// <summary>
	/// Inserter pool, capacity and freed-id stack follow the miner scheme.
	/// </summary>
	public InserterComponent[] inserterPool;
	private int inserterCapacity;
	private int[] inserterRecycle;
	private int inserterRecycleCursor;
	/// <summary>
	/// Assembler pool and its bookkeeping follow the miner scheme.
	/// </summary>
	public AssemblerComponent[] assemblerPool;
	private int assemblerCapacity;
	private int[] assemblerRecycle;
	private int assemblerRecycleCursor;
	/// <summary>
	/// Fractionator pool and its bookkeeping follow the miner scheme.
	/// </summary>
	public FractionateComponent[] fractionatePool;
	private int fractionateCapacity;
	private int[] fractionateRecycle;
	private int fractionateRecycleCursor;
	/// <summary>
	/// Ejector pool; its live count (cursor - recycle count - 1) decides whether GameTick requests
	/// the star's sphere.
	/// </summary>
	public EjectorComponent[] ejectorPool;
	private int ejectorCapacity;
	private int[] ejectorRecycle;
	private int ejectorRecycleCursor;
	/// <summary>
	/// Silo pool; its live count is tested the same way as the ejectors'.
	/// </summary>
	public SiloComponent[] siloPool;
	private int siloCapacity;
	private int[] siloRecycle;
	private int siloRecycleCursor;
	/// <summary>
	/// Lab pool; GameTick links labs through nextLabId, which holds lab ids, not entity ids.
	/// </summary>
	public LabComponent[] labPool;
	private int labCapacity;
	private int[] labRecycle;
	private int labRecycleCursor;
}
