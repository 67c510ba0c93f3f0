/*
 * Keeps a planet's power grid. It holds pooled records for generators, nodes, consumers,
 * accumulators and exchangers, plus the networks that group them, and it balances supply and
 * demand on every tick. Each pool hands out ids from a cursor that starts at 1 and reuses freed
 * ids from a recycle stack, so id 0 means "none" throughout. Adding or removing a node or consumer
 * updates a link graph in place: a new node that reaches several networks joins them, and a
 * removal that disconnects a network splits it. RequestDysonSpherePower stores the sphere that
 * GameTick later reads; GameTick then shares energy among each network's members and updates
 * animations, signs and statistics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PowerSystem
{
	public const float kOffPower = 0.1f;

	public PlanetData planet;

	public PlanetFactory factory;

	public PowerGeneratorComponent[] genPool;

	/// <summary>
	/// Next slot that has never been handed out. Slot 0 is never used, so a zero id can stand for
	/// "no generator".
	/// </summary>
	public int genCursor = 1;

	private int genCapacity;

	/// <summary>
	/// Stack of freed generator ids; genRecycleCursor is its height. New components pop from it
	/// before advancing genCursor.
	/// </summary>
	private int[] genRecycle;

	private int genRecycleCursor;

	/// <summary>
	/// The node, consumer, accumulator, exchanger and network pools below use the same cursor,
	/// capacity and recycle-stack scheme as the generator pool.
	/// </summary>
	public PowerNodeComponent[] nodePool;

	public int nodeCursor = 1;

	private int nodeCapacity;

	private int[] nodeRecycle;

	private int nodeRecycleCursor;

	public PowerConsumerComponent[] consumerPool;

	public int consumerCursor = 1;

	private int consumerCapacity;

	private int[] consumerRecycle;

	private int consumerRecycleCursor;

	public PowerAccumulatorComponent[] accPool;

	public int accCursor = 1;

	private int accCapacity;

	private int[] accRecycle;

	private int accRecycleCursor;

	public PowerExchangerComponent[] excPool;

	public int excCursor = 1;

	private int excCapacity;

	private int[] excRecycle;

	private int excRecycleCursor;

	/// <summary>
	/// Network objects indexed by id; an entry may be null. A network whose id field is 0 is free,
	/// except slot 0, which is the holder for consumers that no node covers.
	/// </summary>
	public PowerNetwork[] netPool;

	public int netCursor = 1;

	private int netCapacity;

	private int[] netRecycle;

	private int netRecycleCursor;

	/// <summary>
	/// Per-network share of demand met in the last GameTick, indexed by network id; node animations
	/// and player charging read it.
	/// </summary>
	public float[] networkServes;

	/// <summary>
	/// Per-network share of generator capacity actually drawn in the last GameTick, indexed by
	/// network id.
	/// </summary>
	public float[] networkGenerates;

	/// <summary>
	/// Scratch list shared by OnNodeAdded and OnNodeRemoving. It is cleared before and after each
	/// use, so the two calls must not overlap.
	/// </summary>
	private List<int> _tmp_ints = new List<int>();

	/// <summary>
	/// Scratch node list used first by line_arragement_for_remove_node and then by the split loop
	/// in OnNodeRemoving; the arrangement clears it before the split loop fills it again.
	/// </summary>
	private List<PowerNetworkStructures.Node> _tmp_nodes = new List<PowerNetworkStructures.Node>();

	/// <summary>
	/// Per-neighbour state for line arrangement, indexed by position in a node's conns: 0 not yet
	/// decided, 1 line added, -1 line dropped.
	/// </summary>
	private int[] tmp_state;

	/// <summary>
	/// Set by RequestDysonSpherePower and read by GameTick for the gamma receivers' response
	/// coefficient.
	/// </summary>
	private DysonSphere dysonSphere;

	/// <summary>
	/// Starts every pool at capacity 8 and creates network 0 with id 0. RemoveNetwork ignores id 0,
	/// so this holder of uncovered consumers is never recycled.
	/// </summary>
	public PowerSystem(PlanetData _planet)
	{
		planet = _planet;
		factory = planet.factory;
		SetGeneratorCapacity(8);
		SetNodeCapacity(8);
		SetConsumerCapacity(8);
		SetAccumulatorCapacity(8);
		SetExchangerCapacity(8);
		SetNetworkCapacity(8);
		netPool[0] = new PowerNetwork();
		netPool[0].Reset(0);
	}

	/// <summary>
	/// Leaves every pool null; Import must run before any other member touches the pools.
	/// </summary>
	public PowerSystem(PlanetData _planet, bool import)
	{
		planet = _planet;
		factory = planet.factory;
	}

	/// <summary>
	/// Drops every pool and puts the cursors back to 1, the value an empty pool starts from. Each
	/// live network is freed before its slot is cleared.
	/// </summary>
	public void Free()
	{
		genPool = null;
		genCursor = 1;
		genCapacity = 0;
		genRecycle = null;
		genRecycleCursor = 0;
		nodePool = null;
		nodeCursor = 1;
		nodeCapacity = 0;
		nodeRecycle = null;
		nodeRecycleCursor = 0;
		consumerPool = null;
		consumerCursor = 1;
		consumerCapacity = 0;
		consumerRecycle = null;
		consumerRecycleCursor = 0;
		accPool = null;
		accCursor = 1;
		accCapacity = 0;
		accRecycle = null;
		accRecycleCursor = 0;
		excPool = null;
		excCursor = 1;
		excCapacity = 0;
		excRecycle = null;
		excRecycleCursor = 0;
		for (int i = 0; i < netPool.Length; i++)
		{
			if (netPool[i] != null)
			{
				netPool[i].Free();
				netPool[i] = null;
			}
		}
		netPool = null;
		netCursor = 1;
		netCapacity = 0;
		netRecycle = null;
		netRecycleCursor = 0;
	}

	/// <summary>
	/// Writes one leading int, then the six pools in the order generator, node, consumer,
	/// accumulator, exchanger, network. Each pool writes its capacity, cursor, recycle height, its
	/// records from 1 up to the cursor, then the recycled ids. Import reads the same layout, so the
	/// two methods must change together.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(genCapacity);
		w.Write(genCursor);
		w.Write(genRecycleCursor);
		// Slot 0 is never handed out, so writing starts at 1.
		for (int i = 1; i < genCursor; i++)
		{
			genPool[i].Export(w);
		}
		for (int j = 0; j < genRecycleCursor; j++)
		{
			w.Write(genRecycle[j]);
		}
		w.Write(nodeCapacity);
		w.Write(nodeCursor);
		w.Write(nodeRecycleCursor);
		for (int k = 1; k < nodeCursor; k++)
		{
			nodePool[k].Export(w);
		}
		for (int l = 0; l < nodeRecycleCursor; l++)
		{
			w.Write(nodeRecycle[l]);
		}
		w.Write(consumerCapacity);
		w.Write(consumerCursor);
		w.Write(consumerRecycleCursor);
		for (int m = 1; m < consumerCursor; m++)
		{
			consumerPool[m].Export(w);
		}
		for (int n = 0; n < consumerRecycleCursor; n++)
		{
			w.Write(consumerRecycle[n]);
		}
		w.Write(accCapacity);
		w.Write(accCursor);
		w.Write(accRecycleCursor);
		for (int accIndex = 1; accIndex < accCursor; accIndex++)
		{
			accPool[accIndex].Export(w);
		}
		for (int accRecycleIndex = 0; accRecycleIndex < accRecycleCursor; accRecycleIndex++)
		{
			w.Write(accRecycle[accRecycleIndex]);
		}
		w.Write(excCapacity);
		w.Write(excCursor);
		w.Write(excRecycleCursor);
		for (int excIndex = 1; excIndex < excCursor; excIndex++)
		{
			excPool[excIndex].Export(w);
		}
		for (int excRecycleIndex = 0; excRecycleIndex < excRecycleCursor; excRecycleIndex++)
		{
			w.Write(excRecycle[excRecycleIndex]);
		}
		w.Write(netCapacity);
		w.Write(netCursor);
		w.Write(netRecycleCursor);
		// Networks are written from index 0 so that network 0 and its uncovered consumers are
		// saved. Each slot is written as a flag, 1 for present and 0 for null, followed by the
		// network's data when present.
		for (int netIndex = 0; netIndex < netCursor; netIndex++)
		{
			if (netPool[netIndex] != null)
			{
				w.Write(1);
				netPool[netIndex].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int netRecycleIndex = 0; netRecycleIndex < netRecycleCursor; netRecycleIndex++)
		{
			w.Write(netRecycle[netRecycleIndex]);
		}
	}

	/// <summary>
	/// Reads the layout Export writes, in the same order. Each pool's capacity is applied before
	/// its cursor-bounded loops so the arrays those loops index already exist.
	/// </summary>
	public void Import(BinaryReader r)
	{
		// Leading int written by Export; its value is not used.
		r.ReadInt32();
		int newCapacity = 0;
		newCapacity = r.ReadInt32();
		SetGeneratorCapacity(newCapacity);
		genCursor = r.ReadInt32();
		genRecycleCursor = r.ReadInt32();
		for (int i = 1; i < genCursor; i++)
		{
			genPool[i].Import(r);
		}
		for (int j = 0; j < genRecycleCursor; j++)
		{
			genRecycle[j] = r.ReadInt32();
		}
		newCapacity = r.ReadInt32();
		SetNodeCapacity(newCapacity);
		nodeCursor = r.ReadInt32();
		nodeRecycleCursor = r.ReadInt32();
		for (int k = 1; k < nodeCursor; k++)
		{
			nodePool[k].Import(r);
		}
		for (int l = 0; l < nodeRecycleCursor; l++)
		{
			nodeRecycle[l] = r.ReadInt32();
		}
		newCapacity = r.ReadInt32();
		SetConsumerCapacity(newCapacity);
		consumerCursor = r.ReadInt32();
		consumerRecycleCursor = r.ReadInt32();
		for (int m = 1; m < consumerCursor; m++)
		{
			consumerPool[m].Import(r);
		}
		for (int n = 0; n < consumerRecycleCursor; n++)
		{
			consumerRecycle[n] = r.ReadInt32();
		}
		newCapacity = r.ReadInt32();
		SetAccumulatorCapacity(newCapacity);
		accCursor = r.ReadInt32();
		accRecycleCursor = r.ReadInt32();
		for (int accIndex = 1; accIndex < accCursor; accIndex++)
		{
			accPool[accIndex].Import(r);
		}
		for (int accRecycleIndex = 0; accRecycleIndex < accRecycleCursor; accRecycleIndex++)
		{
			accRecycle[accRecycleIndex] = r.ReadInt32();
		}
		newCapacity = r.ReadInt32();
		SetExchangerCapacity(newCapacity);
		excCursor = r.ReadInt32();
		excRecycleCursor = r.ReadInt32();
		for (int excIndex = 1; excIndex < excCursor; excIndex++)
		{
			excPool[excIndex].Import(r);
		}
		for (int excRecycleIndex = 0; excRecycleIndex < excRecycleCursor; excRecycleIndex++)
		{
			excRecycle[excRecycleIndex] = r.ReadInt32();
		}
		newCapacity = r.ReadInt32();
		SetNetworkCapacity(newCapacity);
		netCursor = r.ReadInt32();
		netRecycleCursor = r.ReadInt32();
		for (int netIndex = 0; netIndex < netCursor; netIndex++)
		{
			int hasNetwork = r.ReadInt32();
			if (hasNetwork == 1)
			{
				// Reset(0) puts the new network in its reset state before its saved data is read.
				netPool[netIndex] = new PowerNetwork();
				netPool[netIndex].Reset(0);
				netPool[netIndex].Import(r);
			}
			else
			{
				netPool[netIndex] = null;
			}
		}
		for (int netRecycleIndex = 0; netRecycleIndex < netRecycleCursor; netRecycleIndex++)
		{
			netRecycle[netRecycleIndex] = r.ReadInt32();
		}
	}

	/// <summary>
	/// Allocates fresh arrays and copies min(old, new) records. The recycle array is replaced
	/// empty, which loses nothing: New* grows a pool only when its recycle stack is empty, and
	/// Import fills the stack after setting capacity. Example: with capacity 8, handing out id 8
	/// grows the pool to 16 and copies slots 0 to 7.
	/// </summary>
	private void SetGeneratorCapacity(int newCapacity)
	{
		PowerGeneratorComponent[] sourceArray = genPool;
		genPool = new PowerGeneratorComponent[newCapacity];
		genRecycle = new int[newCapacity];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, genPool, (newCapacity > genCapacity) ? genCapacity : newCapacity);
		}
		genCapacity = newCapacity;
	}

	/// <summary>
	/// Pops a freed id if there is one, otherwise takes the cursor, and fills the record from the
	/// prefab. The generator joins no network here. OnNodeAdded reads the entity's powerGenId, so
	/// the generator must exist before the entity's node is added if it is to join that node's
	/// network.
	/// </summary>
	public int NewGeneratorComponent(int entityId, PrefabDesc desc)
	{
		int genId = 0;
		if (genRecycleCursor > 0)
		{
			genId = genRecycle[--genRecycleCursor];
		}
		else
		{
			genId = genCursor++;
			// Example: with capacity 8 and cursor 8, id 8 would be out of range; doubling to 16
			// makes it valid before it is written.
			if (genId == genCapacity)
			{
				SetGeneratorCapacity(genCapacity * 2);
			}
		}
		// Records are structs written through the array index, so each assignment changes the
		// pooled element itself.
		genPool[genId].id = genId;
		genPool[genId].entityId = entityId;
		genPool[genId].photovoltaic = desc.photovoltaic;
		genPool[genId].wind = desc.windForcedPower;
		genPool[genId].gamma = desc.gammaRayReceiver;
		genPool[genId].genEnergyPerTick = desc.genEnergyPerTick;
		genPool[genId].useFuelPerTick = desc.useFuelPerTick;
		genPool[genId].fuelMask = (short)desc.fuelMask;
		genPool[genId].catalystId = desc.powerCatalystId;
		// Catalyst, product and warmup fields are zeroed so that a reused slot keeps nothing from
		// its previous owner.
		genPool[genId].catalystPoint = 0;
		genPool[genId].productId = 0;
		genPool[genId].productCount = 0f;
		genPool[genId].productHeat = desc.powerProductHeat;
		genPool[genId].warmup = 0f;
		genPool[genId].warmupSpeed = 0f;
		// ionEnhance = sqrt(R² - r²) / R, where R is the planet radius plus 0.6 of the ion height.
		// Example: radius 200 and ion height 100 give R = 260, so sqrt(67600 - 40000) / 260 ≈
		// 0.639.
		float ionRadius = planet.realRadius + planet.ionHeight * 0.6f;
		float radius = planet.realRadius;
		genPool[genId].ionEnhance = Mathf.Sqrt(ionRadius * ionRadius - radius * radius) / ionRadius;
		// Stores the entity position scaled to unit length.
		Vector3 normalized = factory.entityPool[entityId].pos.normalized;
		genPool[genId].x = normalized.x;
		genPool[genId].y = normalized.y;
		genPool[genId].z = normalized.z;
		factory.entityPool[entityId].powerGenId = genId;
		return genId;
	}

	/// <summary>
	/// The id check makes a repeated removal do nothing, so an id is never pushed onto the recycle
	/// stack twice. Network lists are not touched here; OnNodeRemoving drops generators from them.
	/// </summary>
	public void RemoveGeneratorComponent(int id)
	{
		if (genPool[id].id != 0)
		{
			genPool[id].id = 0;
			genPool[id].entityId = 0;
			genPool[id].SetEmpty();
			genRecycle[genRecycleCursor++] = id;
		}
	}

	private void SetNodeCapacity(int newCapacity)
	{
		PowerNodeComponent[] sourceArray = nodePool;
		nodePool = new PowerNodeComponent[newCapacity];
		nodeRecycle = new int[newCapacity];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, nodePool, (newCapacity > nodeCapacity) ? nodeCapacity : newCapacity);
		}
		nodeCapacity = newCapacity;
	}

	/// <summary>
	/// Computes the node's power point in world space, then links the node into the graph through
	/// OnNodeAdded and refreshes the factory model.
	/// </summary>
	public int NewNodeComponent(int entityId, float conn, float cover)
	{
		int nodeId = 0;
		if (nodeRecycleCursor > 0)
		{
			nodeId = nodeRecycle[--nodeRecycleCursor];
		}
		else
		{
			nodeId = nodeCursor++;
			if (nodeId == nodeCapacity)
			{
				SetNodeCapacity(nodeCapacity * 2);
			}
		}
		nodePool[nodeId].id = nodeId;
		nodePool[nodeId].entityId = entityId;
		nodePool[nodeId].connectDistance = conn;
		nodePool[nodeId].coverRadius = cover;
		Vector3 localPowerPoint = Vector3.up;
		ItemProto itemProto = LDB.items.Select(factory.entityPool[entityId].protoId);
		if (itemProto != null)
		{
			localPowerPoint = itemProto.prefabDesc.powerPoint;
		}
		// Power point = entity position + entity rotation × the prefab's local power point;
		// Vector3.up is used when no item proto is found.
		nodePool[nodeId].powerPoint = factory.entityPool[entityId].pos + factory.entityPool[entityId].rot * localPowerPoint;
		nodePool[nodeId].isCharger = itemProto.prefabDesc.isPowerCharger;
		nodePool[nodeId].workEnergyPerTick = (int)itemProto.prefabDesc.workEnergyPerTick;
		nodePool[nodeId].idleEnergyPerTick = (int)itemProto.prefabDesc.idleEnergyPerTick;
		factory.entityPool[entityId].powerNodeId = nodeId;
		// The power point must already be set here, because the line arrangement run at the end of
		// OnNodeAdded measures power points.
		OnNodeAdded(nodeId);
		if (factory.planet.factoryModel != null)
		{
			factory.planet.factoryModel.RefreshPowerNodes();
		}
		return nodeId;
	}

	/// <summary>
	/// OnNodeRemoving runs before entityId is cleared, because it reads the entity's attached ids
	/// and the node's networkId.
	/// </summary>
	public void RemoveNodeComponent(int id)
	{
		if (nodePool[id].id != 0)
		{
			OnNodeRemoving(id);
			nodePool[id].id = 0;
			nodePool[id].entityId = 0;
			nodePool[id].SetEmpty();
			nodeRecycle[nodeRecycleCursor++] = id;
			if (factory.planet.factoryModel != null)
			{
				factory.planet.factoryModel.RefreshPowerNodes();
			}
		}
	}

	private void SetConsumerCapacity(int newCapacity)
	{
		PowerConsumerComponent[] sourceArray = consumerPool;
		consumerPool = new PowerConsumerComponent[newCapacity];
		consumerRecycle = new int[newCapacity];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, consumerPool, (newCapacity > consumerCapacity) ? consumerCapacity : newCapacity);
		}
		consumerCapacity = newCapacity;
	}

	/// <summary>
	/// Creates the consumer record, moves its plug position to the end of any stack of multi-level
	/// objects, and only then places it into a network.
	/// </summary>
	public int NewConsumerComponent(int entityId, long work, long idle)
	{
		int conId = 0;
		if (consumerRecycleCursor > 0)
		{
			conId = consumerRecycle[--consumerRecycleCursor];
		}
		else
		{
			conId = consumerCursor++;
			if (conId == consumerCapacity)
			{
				SetConsumerCapacity(consumerCapacity * 2);
			}
		}
		consumerPool[conId].id = conId;
		consumerPool[conId].entityId = entityId;
		consumerPool[conId].plugPos = factory.entityPool[entityId].pos;
		consumerPool[conId].workEnergyPerTick = work;
		consumerPool[conId].idleEnergyPerTick = idle;
		// Follows a stack one object at a time. It reads connection slot 14 of the current object
		// and moves on when the object at the other end is attached by its slot 15 as an input;
		// the plug takes that object's position. Positive ids are entities and negative ids are
		// prebuilds.
		int objId = entityId;
		int guard = 0;
		while (ObjectCanMultiLevel(objId))
		{
			factory.ReadObjectConn(objId, 14, out var isOutput, out var otherObjId, out var otherSlot);
			if (otherObjId != 0 && otherSlot == 15 && !isOutput)
			{
				objId = otherObjId;
				consumerPool[conId].plugPos = GetObjectPosition(objId);
				// The guard stops the walk after 257 hops if the chain never ends.
				if (guard++ == 256)
				{
					Assert.CannotBeReached();
					break;
				}
				continue;
			}
			break;
		}
		factory.entityPool[entityId].powerConId = conId;
		// Coverage is measured from plugPos, so this must follow the stack walk.
		OnConsumerAdded(conId);
		if (factory.planet.factoryModel != null)
		{
			factory.planet.factoryModel.RefreshPowerConsumers();
		}
		return conId;
	}

	/// <summary>
	/// OnConsumerRemoving runs before the record is cleared, because it reads the consumer's
	/// networkId.
	/// </summary>
	public void RemoveConsumerComponent(int id)
	{
		if (consumerPool[id].id != 0)
		{
			OnConsumerRemoving(id);
			consumerPool[id].id = 0;
			consumerPool[id].entityId = 0;
			consumerPool[id].SetEmpty();
			consumerRecycle[consumerRecycleCursor++] = id;
			if (factory.planet.factoryModel != null)
			{
				factory.planet.factoryModel.RefreshPowerConsumers();
			}
		}
	}

	/// <summary>
	/// Zero means no object. A positive id indexes entityPool and a negative id indexes
	/// prebuildPool at -id. A missing item proto counts as not multi-level.
	/// </summary>
	private bool ObjectCanMultiLevel(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		ItemProto itemProto;
		if (objId > 0)
		{
			itemProto = LDB.items.Select(factory.entityPool[objId].protoId);
			return itemProto?.prefabDesc.multiLevel ?? false;
		}
		itemProto = LDB.items.Select(factory.prebuildPool[-objId].protoId);
		return itemProto?.prefabDesc.multiLevel ?? false;
	}

	/// <summary>
	/// Same sign rule as ObjectCanMultiLevel; id 0 gives the zero vector.
	/// </summary>
	private Vector3 GetObjectPosition(int objId)
	{
		if (objId == 0)
		{
			return Vector3.zero;
		}
		if (objId > 0)
		{
			return factory.entityPool[objId].pos;
		}
		return factory.prebuildPool[-objId].pos;
	}

	private void SetAccumulatorCapacity(int newCapacity)
	{
		PowerAccumulatorComponent[] sourceArray = accPool;
		accPool = new PowerAccumulatorComponent[newCapacity];
		accRecycle = new int[newCapacity];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, accPool, (newCapacity > accCapacity) ? accCapacity : newCapacity);
		}
		accCapacity = newCapacity;
	}

	public int NewAccumulatorComponent(int entityId, long input, long output, long max)
	{
		int accId = 0;
		if (accRecycleCursor > 0)
		{
			accId = accRecycle[--accRecycleCursor];
		}
		else
		{
			accId = accCursor++;
			if (accId == accCapacity)
			{
				SetAccumulatorCapacity(accCapacity * 2);
			}
		}
		accPool[accId].id = accId;
		accPool[accId].entityId = entityId;
		accPool[accId].inputEnergyPerTick = input;
		accPool[accId].outputEnergyPerTick = output;
		accPool[accId].curEnergy = 0L;
		accPool[accId].maxEnergy = max;
		factory.entityPool[entityId].powerAccId = accId;
		return accId;
	}

	public void RemoveAccumulatorComponent(int id)
	{
		if (accPool[id].id != 0)
		{
			accPool[id].id = 0;
			accPool[id].entityId = 0;
			accPool[id].SetEmpty();
			accRecycle[accRecycleCursor++] = id;
		}
	}

	private void SetExchangerCapacity(int newCapacity)
	{
		PowerExchangerComponent[] sourceArray = excPool;
		excPool = new PowerExchangerComponent[newCapacity];
		excRecycle = new int[newCapacity];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, excPool, (newCapacity > excCapacity) ? excCapacity : newCapacity);
		}
		excCapacity = newCapacity;
	}

	public int NewExchangerComponent(int entityId, PrefabDesc desc)
	{
		int excId = 0;
		if (excRecycleCursor > 0)
		{
			excId = excRecycle[--excRecycleCursor];
		}
		else
		{
			excId = excCursor++;
			if (excId == excCapacity)
			{
				SetExchangerCapacity(excCapacity * 2);
			}
		}
		excPool[excId].id = excId;
		excPool[excId].entityId = entityId;
		excPool[excId].energyPerTick = desc.exchangeEnergyPerTick;
		excPool[excId].curPoolEnergy = 0L;
		excPool[excId].poolMaxEnergy = desc.maxExcEnergy;
		excPool[excId].emptyId = desc.emptyId;
		excPool[excId].fullId = desc.fullId;
		excPool[excId].targetState = 0f;
		excPool[excId].state = 0f;
		factory.entityPool[entityId].powerExcId = excId;
		return excId;
	}

	public void RemoveExchangerComponent(int id)
	{
		if (excPool[id].id != 0)
		{
			excPool[id].id = 0;
			excPool[id].entityId = 0;
			excPool[id].SetEmpty();
			excRecycle[excRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Also reallocates networkServes and networkGenerates at the new size, which drops last tick's
	/// ratios until GameTick writes them again.
	/// </summary>
	private void SetNetworkCapacity(int newCapacity)
	{
		PowerNetwork[] sourceArray = netPool;
		netPool = new PowerNetwork[newCapacity];
		netRecycle = new int[newCapacity];
		if (sourceArray != null)
		{
			Array.Copy(sourceArray, netPool, (newCapacity > netCapacity) ? netCapacity : newCapacity);
		}
		netCapacity = newCapacity;
		networkServes = new float[newCapacity];
		networkGenerates = new float[newCapacity];
	}

	/// <summary>
	/// A recycled slot keeps its network object, which is reused; Reset with the new id marks it
	/// live.
	/// </summary>
	public int NewNetwork()
	{
		int netId = 0;
		if (netRecycleCursor > 0)
		{
			netId = netRecycle[--netRecycleCursor];
		}
		else
		{
			netId = netCursor++;
			if (netId == netCapacity)
			{
				SetNetworkCapacity(netCapacity * 2);
			}
		}
		if (netPool[netId] == null)
		{
			netPool[netId] = new PowerNetwork();
		}
		netPool[netId].Reset(netId);
		return netId;
	}

	/// <summary>
	/// Reset(0) marks the network free but keeps the object for reuse. The id check stops a double
	/// push onto the recycle stack and leaves network 0 alone.
	/// </summary>
	public void RemoveNetwork(int id)
	{
		if (netPool[id] != null && netPool[id].id != 0)
		{
			netPool[id].Reset(0);
			netRecycle[netRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Builds a graph node for the new power node and links it to every node within reach in any
	/// live network. It claims the consumers it covers, puts itself into a network, absorbs any
	/// other networks its links touch, and finally rearranges visible lines.
	/// </summary>
	public void OnNodeAdded(int nodeId)
	{
		EntityData[] entityPool = factory.entityPool;
		PowerNodeComponent powerNodeComponent = nodePool[nodeId];
		int entityId = powerNodeComponent.entityId;
		Assert.True(entityPool[entityId].id == entityId);
		Vector3 pos = entityPool[entityId].pos;
		PowerNetworkStructures.Node node = new PowerNetworkStructures.Node(nodeId);
		node.x = pos.x;
		node.y = pos.y;
		node.z = pos.z;
		// Squared distances are compared throughout, so no square roots are needed.
		node.connDistance2 = powerNodeComponent.connectDistance * powerNodeComponent.connectDistance;
		node.coverRadius2 = powerNodeComponent.coverRadius * powerNodeComponent.coverRadius;
		node.genId = entityPool[entityId].powerGenId;
		node.accId = entityPool[entityId].powerAccId;
		node.excId = entityPool[entityId].powerExcId;
		// Starts at 1, so network 0 is skipped; it holds consumers but no nodes.
		for (int i = 1; i < netCursor; i++)
		{
			if (netPool[i] == null || netPool[i].id == 0)
			{
				continue;
			}
			List<PowerNetworkStructures.Node> nodes = netPool[i].nodes;
			int count = nodes.Count;
			for (int j = 0; j < count; j++)
			{
				PowerNetworkStructures.Node other = nodes[j];
				float dx = node.x - other.x;
				float dy = node.y - other.y;
				float dz = node.z - other.z;
				float dist2 = dx * dx + dy * dy + dz * dz;
				// Two nodes link when their distance is within the larger of their two reaches.
				// Example: reaches 10 and 20 (squared 100 and 400) at distance 15 (squared 225)
				// link because 225 ≤ 400.
				float connDist2 = node.connDistance2;
				if (connDist2 < other.connDistance2)
				{
					connDist2 = other.connDistance2;
				}
				if (dist2 <= connDist2)
				{
					list_sorted_add(node.conns, other);
					list_sorted_add(other.conns, node);
				}
			}
		}
		// Claims the uncovered consumers whose plug lies inside this node's cover radius.
		foreach (int consumer in netPool[0].consumers)
		{
			Vector3 plugPos = consumerPool[consumer].plugPos;
			float dx = node.x - plugPos.x;
			float dy = node.y - plugPos.y;
			float dz = node.z - plugPos.z;
			float dist2 = dx * dx + dy * dy + dz * dz;
			float coverDist2 = node.coverRadius2;
			if (dist2 <= coverDist2)
			{
				list_sorted_add(node.consumers, consumer);
			}
		}
		// The consumers are taken out of network 0 after the scan, because removing items from a
		// List while a foreach runs over it throws.
		foreach (int consumer2 in node.consumers)
		{
			netPool[0].consumers.Remove(consumer2);
		}
		// Consumers already served by neighbours are also recorded on this node if it covers them,
		// so one consumer can be listed by several nodes. OnNodeRemoving relies on this to keep
		// such a consumer powered when one of its nodes goes.
		foreach (PowerNetworkStructures.Node conn in node.conns)
		{
			foreach (int consumer3 in conn.consumers)
			{
				Vector3 plugPos = consumerPool[consumer3].plugPos;
				float dx = node.x - plugPos.x;
				float dy = node.y - plugPos.y;
				float dz = node.z - plugPos.z;
				float dist2 = dx * dx + dy * dy + dz * dz;
				float coverDist2 = node.coverRadius2;
				if (dist2 <= coverDist2)
				{
					list_sorted_add(node.consumers, consumer3);
				}
			}
		}
		// The node joins the network of its first neighbour; an isolated node gets a new network.
		int netId = ((node.conns.Count > 0) ? nodePool[node.conns[0].id].networkId : 0);
		if (netId == 0)
		{
			netId = NewNetwork();
		}
		PowerNetwork powerNetwork = netPool[netId];
		list_sorted_add(powerNetwork.nodes, node);
		nodePool[nodeId].networkId = netId;
		list_sorted_merge(powerNetwork.consumers, node.consumers);
		foreach (int consumer4 in node.consumers)
		{
			consumerPool[consumer4].networkId = netId;
		}
		if (node.genId > 0)
		{
			list_sorted_add(powerNetwork.generators, node.genId);
			genPool[node.genId].networkId = netId;
		}
		if (node.accId > 0)
		{
			list_sorted_add(powerNetwork.accumulators, node.accId);
			accPool[node.accId].networkId = netId;
		}
		if (node.excId > 0)
		{
			list_sorted_add(powerNetwork.exchangers, node.excId);
			excPool[node.excId].networkId = netId;
		}
		// Collects, sorted and without duplicates, every other network that a neighbour belongs
		// to; each of them gets merged into netId.
		_tmp_ints.Clear();
		for (int k = 0; k < node.conns.Count; k++)
		{
			PowerNetworkStructures.Node connNode = node.conns[k];
			int networkId = nodePool[connNode.id].networkId;
			// Every neighbour must already belong to a live network.
			Assert.Positive(networkId);
			if (networkId > 0 && networkId != netId)
			{
				list_sorted_add(_tmp_ints, networkId);
			}
		}
		// Relabels every member of each absorbed network to netId, then merges its sorted member
		// lists into the chosen network's lists.
		for (int l = 0; l < _tmp_ints.Count; l++)
		{
			int otherNetId = _tmp_ints[l];
			PowerNetwork otherNetwork = netPool[otherNetId];
			if (otherNetwork == null || otherNetwork.id != otherNetId)
			{
				Assert.CannotBeReached();
				continue;
			}
			foreach (PowerNetworkStructures.Node mergedNode in otherNetwork.nodes)
			{
				nodePool[mergedNode.id].networkId = netId;
			}
			foreach (int consumer5 in otherNetwork.consumers)
			{
				consumerPool[consumer5].networkId = netId;
			}
			foreach (int generator in otherNetwork.generators)
			{
				genPool[generator].networkId = netId;
			}
			foreach (int accumulator in otherNetwork.accumulators)
			{
				accPool[accumulator].networkId = netId;
			}
			foreach (int exchanger in otherNetwork.exchangers)
			{
				excPool[exchanger].networkId = netId;
			}
			list_sorted_merge(powerNetwork.nodes, otherNetwork.nodes);
			list_sorted_merge(powerNetwork.consumers, otherNetwork.consumers);
			list_sorted_merge(powerNetwork.generators, otherNetwork.generators);
			list_sorted_merge(powerNetwork.accumulators, otherNetwork.accumulators);
			list_sorted_merge(powerNetwork.exchangers, otherNetwork.exchangers);
		}
		// Absorbed networks are freed only after all merges, so their ids become reusable.
		for (int m = 0; m < _tmp_ints.Count; m++)
		{
			RemoveNetwork(_tmp_ints[m]);
		}
		_tmp_ints.Clear();
		// Lines are arranged last, once the node's links are final.
		line_arragement_for_add_node(node);
	}

	/// <summary>
	/// Scans live networks in id order. In the first one that has a node covering the plug, it adds
	/// the consumer to every covering node of that network. If no network covers it, the consumer
	/// goes to network 0.
	/// </summary>
	public void OnConsumerAdded(int consumerId)
	{
		EntityData[] entityPool = factory.entityPool;
		int entityId = consumerPool[consumerId].entityId;
		Assert.True(entityPool[entityId].id == entityId);
		Vector3 plugPos = consumerPool[consumerId].plugPos;
		int netId = 0;
		for (int i = 1; i < netCursor; i++)
		{
			if (netPool[i] == null || netPool[i].id == 0)
			{
				continue;
			}
			List<PowerNetworkStructures.Node> nodes = netPool[i].nodes;
			int count = nodes.Count;
			for (int j = 0; j < count; j++)
			{
				PowerNetworkStructures.Node node = nodes[j];
				float dx = plugPos.x - node.x;
				float dy = plugPos.y - node.y;
				float dz = plugPos.z - node.z;
				float dist2 = dx * dx + dy * dy + dz * dz;
				if (dist2 <= node.coverRadius2)
				{
					netId = i;
					list_sorted_add(node.consumers, consumerId);
				}
			}
			// Stops after the first network with coverage; nodes of later networks that also cover
			// the plug do not list the consumer.
			if (netId != 0)
			{
				break;
			}
		}
		// When netId is still 0 this is network 0, whose id is 0, so the assertion holds.
		PowerNetwork powerNetwork = netPool[netId];
		Assert.True(powerNetwork.id == netId);
		list_sorted_add(powerNetwork.consumers, consumerId);
		consumerPool[consumerId].networkId = netId;
	}

	/// <summary>
	/// Detaches a node before its record is cleared. It drops the entity's generator, accumulator
	/// and exchanger from the network, hands back consumers nobody else covers, and removes the
	/// node. It then frees the network if it is now empty, or splits it if the node was holding
	/// parts of it together.
	/// </summary>
	public void OnNodeRemoving(int nodeId)
	{
		PowerNodeComponent powerNodeComponent = nodePool[nodeId];
		EntityData[] entityPool = factory.entityPool;
		int entityId = powerNodeComponent.entityId;
		int powerGenId = entityPool[entityId].powerGenId;
		int powerAccId = entityPool[entityId].powerAccId;
		int powerExcId = entityPool[entityId].powerExcId;
		int networkId = powerNodeComponent.networkId;
		PowerNetwork powerNetwork = netPool[networkId];
		Assert.NotNull(powerNetwork);
		if (powerNetwork == null)
		{
			return;
		}
		Assert.True(powerNetwork.id == networkId);
		// Only the network lists change; the pool records keep their networkId.
		if (powerGenId > 0)
		{
			powerNetwork.generators.Remove(powerGenId);
		}
		if (powerAccId > 0)
		{
			powerNetwork.accumulators.Remove(powerAccId);
		}
		if (powerExcId > 0)
		{
			powerNetwork.exchangers.Remove(powerExcId);
		}
		List<PowerNetworkStructures.Node> nodes = powerNetwork.nodes;
		int count = nodes.Count;
		int index = -1;
		PowerNetworkStructures.Node node = null;
		for (int i = 0; i < count; i++)
		{
			if (nodes[i].id == nodeId)
			{
				index = i;
				node = nodes[i];
				break;
			}
		}
		Assert.NotNull(node);
		if (node != null)
		{
			// Runs while the node's links are still intact, because it re-runs the arrangement for
			// each neighbour over their links, which still include this node.
			line_arragement_for_remove_node(node);
			_tmp_ints.Clear();
			// Unlinks the node from each neighbour and collects every consumer that a neighbour
			// still covers.
			foreach (PowerNetworkStructures.Node conn in node.conns)
			{
				conn.conns.Remove(node);
				_tmp_ints.AddRange(conn.consumers);
			}
			// A consumer no neighbour lists becomes unpowered: its network id is set to 0 and it
			// moves to network 0.
			foreach (int consumer in node.consumers)
			{
				if (!_tmp_ints.Contains(consumer))
				{
					consumerPool[consumer].networkId = 0;
					powerNetwork.consumers.Remove(consumer);
					list_sorted_add(netPool[0].consumers, consumer);
				}
			}
			_tmp_ints.Clear();
			powerNetwork.nodes.RemoveAt(index);
			int connCount = node.conns.Count;
			// A node with no links must have been the only node in its network.
			if (connCount == 0)
			{
				Assert.Zero(powerNetwork.nodes.Count);
			}
			if (powerNetwork.nodes.Count == 0)
			{
				RemoveNetwork(networkId);
				return;
			}
			// A leaf node holds nothing together, so its removal cannot split the network.
			if (connCount == 1)
			{
				return;
			}
			// Two neighbours that are linked to each other stay connected, so there is no split.
			if (connCount == 2 && node.conns[0].conns.Contains(node.conns[1]))
			{
				return;
			}
		}
		// Each pass keeps the part of the current network reachable from its first node and moves
		// the unreached nodes into a new network; the next pass checks that new network. Example:
		// removing the centre of a three-armed star keeps one arm in pass 1, keeps the second arm
		// in pass 2, finds nothing in pass 3, and stops. The loop makes at most 25 passes.
		PowerNetwork curNetwork = powerNetwork;
		int splitCount = 0;
		do
		{
			List<PowerNetworkStructures.Node> netNodes = curNetwork.nodes;
			node_dfs(netNodes[0]);
			_tmp_nodes.Clear();
			for (int j = 0; j < netNodes.Count; j++)
			{
				PowerNetworkStructures.Node lost = netNodes[j];
				if (!lost.flag)
				{
					_tmp_nodes.Add(lost);
					foreach (int consumer2 in lost.consumers)
					{
						curNetwork.consumers.Remove(consumer2);
					}
					if (lost.genId > 0)
					{
						curNetwork.generators.Remove(lost.genId);
					}
					if (lost.accId > 0)
					{
						curNetwork.accumulators.Remove(lost.accId);
					}
					if (lost.excId > 0)
					{
						curNetwork.exchangers.Remove(lost.excId);
					}
					// Stepping j back after RemoveAt makes the next node, which has moved into
					// slot j, get checked.
					netNodes.RemoveAt(j);
					j--;
				}
			}
			// node_dfs flags exactly the reached nodes, and those are the ones left in netNodes,
			// so this resets every flag it set.
			clear_node_flags(netNodes);
			if (_tmp_nodes.Count == 0)
			{
				break;
			}
			int id = NewNetwork();
			PowerNetwork newNetwork = netPool[id];
			list_sorted_merge(newNetwork.nodes, _tmp_nodes);
			for (int l = 0; l < _tmp_nodes.Count; l++)
			{
				PowerNetworkStructures.Node movedNode = _tmp_nodes[l];
				nodePool[movedNode.id].networkId = id;
				list_sorted_merge(newNetwork.consumers, movedNode.consumers);
				foreach (int consumer3 in movedNode.consumers)
				{
					consumerPool[consumer3].networkId = id;
				}
				if (movedNode.genId > 0)
				{
					list_sorted_add(newNetwork.generators, movedNode.genId);
					genPool[movedNode.genId].networkId = id;
				}
				if (movedNode.accId > 0)
				{
					list_sorted_add(newNetwork.accumulators, movedNode.accId);
					accPool[movedNode.accId].networkId = id;
				}
				if (movedNode.excId > 0)
				{
					list_sorted_add(newNetwork.exchangers, movedNode.excId);
					excPool[movedNode.excId].networkId = id;
				}
			}
			curNetwork = newNetwork;
		}
		while (splitCount++ < 24);
		Assert.True(splitCount <= 20);
		_tmp_nodes.Clear();
	}

	/// <summary>
	/// Removes the consumer from every node of its network and from the network's list; in network
	/// 0 only the list holds it.
	/// </summary>
	public void OnConsumerRemoving(int consumerId)
	{
		int networkId = consumerPool[consumerId].networkId;
		PowerNetwork powerNetwork = netPool[networkId];
		Assert.NotNull(powerNetwork);
		if (powerNetwork != null)
		{
			Assert.True(powerNetwork.id == networkId);
			List<PowerNetworkStructures.Node> nodes = powerNetwork.nodes;
			// The condition counts i down from Count - 1 to 0, and the iterator clause does the
			// removal, so the body is empty.
			for (int i = nodes.Count; i-- > 0; nodes[i].consumers.Remove(consumerId))
			{
			}
			powerNetwork.consumers.Remove(consumerId);
		}
	}

	/// <summary>
	/// Chooses which graph links are drawn as lines. For each pair of the node's neighbours that
	/// are linked to each other, it treats the node and that pair as a triangle. The clearly
	/// longest side of the triangle loses its line. Distances are squared and measured between
	/// power points.
	/// </summary>
	public void line_arragement_for_add_node(PowerNetworkStructures.Node node)
	{
		if (tmp_state == null)
		{
			tmp_state = new int[1024];
		}
		Array.Clear(tmp_state, 0, tmp_state.Length);
		Vector3 pos = nodePool[node.id].powerPoint;
		for (int i = 0; i < node.conns.Count; i++)
		{
			PowerNetworkStructures.Node nodeA = node.conns[i];
			Vector3 posA = nodePool[nodeA.id].powerPoint;
			for (int j = i + 1; j < node.conns.Count; j++)
			{
				PowerNetworkStructures.Node nodeB = node.conns[j];
				Vector3 posB = nodePool[nodeB.id].powerPoint;
				bool linked = false;
				// Sets linked when nodeB appears in nodeA's links, comparing references; the body
				// is empty.
				for (int k = nodeA.conns.Count; k-- > 0; linked = linked || nodeA.conns[k] == nodeB)
				{
				}
				if (linked)
				{
					float distA = (posA.x - pos.x) * (posA.x - pos.x) + (posA.y - pos.y) * (posA.y - pos.y) + (posA.z - pos.z) * (posA.z - pos.z);
					float distB = (posB.x - pos.x) * (posB.x - pos.x) + (posB.y - pos.y) * (posB.y - pos.y) + (posB.z - pos.z) * (posB.z - pos.z);
					float distAB = (posA.x - posB.x) * (posA.x - posB.x) + (posA.y - posB.y) * (posA.y - posB.y) + (posA.z - posB.z) * (posA.z - posB.z);
					// Largest and smallest of the three squared sides; the middle one is the total
					// minus these two.
					float maxDist = ((distA > distB) ? ((distA > distAB) ? distA : distAB) : ((distB > distAB) ? distB : distAB));
					float minDist = ((distA < distB) ? ((distA < distAB) ? distA : distAB) : ((distB < distAB) ? distB : distAB));
					// A side is dropped only if it exceeds the middle side by 0.1% and the
					// shortest by 5%. Example: squared sides 100, 64 and 36 give thresholds 64.064
					// and 37.8, so only the side of 100 goes. A triangle with three equal sides
					// keeps all its lines.
					float midDist = (distA + distB + distAB - maxDist - minDist) * 1.001f;
					minDist *= 1.05f;
					// Once a neighbour is marked -1, a later triangle cannot add its line back,
					// because lines are added only from state 0.
					if (distA > midDist && distA > minDist)
					{
						tmp_state[i] = -1;
						node.lines.Remove(nodeA);
						nodeA.lines.Remove(node);
					}
					else if (tmp_state[i] == 0)
					{
						list_sorted_add(node.lines, nodeA);
						list_sorted_add(nodeA.lines, node);
						tmp_state[i] = 1;
					}
					if (distB > midDist && distB > minDist)
					{
						tmp_state[j] = -1;
						node.lines.Remove(nodeB);
						nodeB.lines.Remove(node);
					}
					else if (tmp_state[j] == 0)
					{
						list_sorted_add(node.lines, nodeB);
						list_sorted_add(nodeB.lines, node);
						tmp_state[j] = 1;
					}
					// The line between the two neighbours is only ever removed here; their own
					// arrangement runs are what add it.
					if (distAB > midDist && distAB > minDist)
					{
						nodeA.lines.Remove(nodeB);
						nodeB.lines.Remove(nodeA);
					}
				}
			}
			// A neighbour that no triangle decided still gets its line.
			if (tmp_state[i] == 0)
			{
				list_sorted_add(node.lines, nodeA);
				list_sorted_add(nodeA.lines, node);
				tmp_state[i] = 1;
			}
		}
		Array.Clear(tmp_state, 0, tmp_state.Length);
	}

	/// <summary>
	/// Copies the node's links, then re-runs the add arrangement for each neighbour with the
	/// removed node's power point moved to the origin. Edges to it then measure as far as the
	/// neighbour is from the origin, so triangle checks tend to drop those edges rather than lines
	/// between surviving neighbours. Afterwards its remaining lines are stripped from both ends and
	/// the power point is restored.
	/// </summary>
	public void line_arragement_for_remove_node(PowerNetworkStructures.Node node)
	{
		_tmp_nodes.Clear();
		for (int i = 0; i < node.conns.Count; i++)
		{
			_tmp_nodes.Add(node.conns[i]);
		}
		Vector3 savedPoint = nodePool[node.id].powerPoint;
		nodePool[node.id].powerPoint = Vector3.zero;
		for (int j = 0; j < _tmp_nodes.Count; j++)
		{
			line_arragement_for_add_node(_tmp_nodes[j]);
		}
		for (int k = 0; k < node.lines.Count; k++)
		{
			node.lines[k].lines.Remove(node);
		}
		node.lines.Clear();
		nodePool[node.id].powerPoint = savedPoint;
		_tmp_nodes.Clear();
	}

	/// <summary>
	/// Recursive, so stack depth grows with the longest path walked; it relies on every flag being
	/// false beforehand.
	/// </summary>
	private void node_dfs(PowerNetworkStructures.Node n)
	{
		n.flag = true;
		int count = n.conns.Count;
		for (int i = 0; i < count; i++)
		{
			if (!n.conns[i].flag)
			{
				node_dfs(n.conns[i]);
			}
		}
	}

	private void clear_node_flags(List<PowerNetworkStructures.Node> l)
	{
		foreach (PowerNetworkStructures.Node item in l)
		{
			item.flag = false;
		}
	}

	/// <summary>
	/// Merges sorted b into sorted a without duplicates. The cursor only moves forward, so b must
	/// be ascending. Example: a = [2, 5] and b = [1, 5, 7] give [1, 2, 5, 7], with 1 inserted at
	/// the front, 5 matched and 7 appended.
	/// </summary>
	private void list_sorted_merge(List<int> a, List<int> b)
	{
		int count = b.Count;
		int cursor = 0;
		for (int i = 0; i < count; i++)
		{
			int countA = a.Count;
			int value = b[i];
			bool handled = false;
			while (cursor < countA)
			{
				if (a[cursor] == value)
				{
					handled = true;
					break;
				}
				if (a[cursor] > value)
				{
					a.Insert(cursor, value);
					handled = true;
					break;
				}
				cursor++;
			}
			if (!handled)
			{
				a.Add(value);
				// After an append every later value of b is larger, so the cursor jumps to the end
				// and the rest are appended too.
				cursor = a.Count;
			}
		}
	}

	/// <summary>
	/// Same merge as the int version, ordered and deduplicated by node id.
	/// </summary>
	private void list_sorted_merge(List<PowerNetworkStructures.Node> a, List<PowerNetworkStructures.Node> b)
	{
		int count = b.Count;
		int cursor = 0;
		for (int i = 0; i < count; i++)
		{
			PowerNetworkStructures.Node node = b[i];
			int countA = a.Count;
			bool handled = false;
			while (cursor < countA)
			{
				if (a[cursor].id == node.id)
				{
					handled = true;
					break;
				}
				if (a[cursor].id > node.id)
				{
					a.Insert(cursor, node);
					handled = true;
					break;
				}
				cursor++;
			}
			if (!handled)
			{
				a.Add(node);
				cursor = a.Count;
			}
		}
	}

	/// <summary>
	/// Linear insertion that keeps l ascending and ignores a value already present.
	/// </summary>
	private void list_sorted_add(List<int> l, int n)
	{
		int count = l.Count;
		bool handled = false;
		for (int i = 0; i < count; i++)
		{
			if (l[i] == n)
			{
				handled = true;
				break;
			}
			if (l[i] > n)
			{
				l.Insert(i, n);
				handled = true;
				break;
			}
		}
		if (!handled)
		{
			l.Add(n);
		}
	}

	/// <summary>
	/// Same insertion ordered by node id; a node whose id is already present is ignored.
	/// </summary>
	private void list_sorted_add(List<PowerNetworkStructures.Node> l, PowerNetworkStructures.Node n)
	{
		int count = l.Count;
		bool handled = false;
		for (int i = 0; i < count; i++)
		{
			if (l[i].id == n.id)
			{
				handled = true;
				break;
			}
			if (l[i].id > n.id)
			{
				l.Insert(i, n);
				handled = true;
				break;
			}
		}
		if (!handled)
		{
			l.Add(n);
		}
	}

	/// <summary>
	/// Adds this planet's gamma receivers' requests to the star's sphere and stores the sphere for
	/// GameTick, so it must run before GameTick within a tick.
	/// </summary>
	public void RequestDysonSpherePower()
	{
		dysonSphere = factory.gameData.dysonSpheres[planet.star.index];
		float efficiency = 1f - GameMain.history.solarEnergyLossRate;
		// Example: a gross radius of 20000 at sun distance 1 gives 20000 / 40000 = 0.5. The ratio
		// is 0 when there is no sphere.
		float radiusRatio = (float)((dysonSphere != null) ? (dysonSphere.grossRadius / ((double)planet.sunDistance * 40000.0)) : 0.0);
		Vector3 normalized = planet.runtimeLocalSunDirection.normalized;
		long requestEnergy = 0L;
		bool hasReceiver = false;
		for (int i = 1; i < genCursor; i++)
		{
			if (genPool[i].gamma)
			{
				requestEnergy += genPool[i].EnergyCap_Gamma_Req(normalized.x, normalized.y, normalized.z, radiusRatio, efficiency);
				hasReceiver = true;
			}
		}
		// If receivers exist but no sphere yet, one is fetched or created; this tick's request was
		// already summed with a radius ratio of 0.
		if (dysonSphere == null && hasReceiver)
		{
			dysonSphere = factory.CheckOrCreateDysonSphere();
		}
		if (dysonSphere != null)
		{
			dysonSphere.energyReqCurrentTick += requestEnergy;
		}
	}

	/// <summary>
	/// For each live network it sums demand, including chargers, and collects exchanger and
	/// generator capacity. It then charges or drains accumulators, feeds exchangers, and draws
	/// generators in proportion. Factory statistics, consumer signs, node animations and player
	/// charging are updated last.
	/// </summary>
	public void GameTick(long time, bool isActive)
	{
		ProductionStatistics production = GameMain.statistics.production;
		FactoryProductionStat factoryProductionStat = production.factoryStatPool[factory.index];
		int[] productRegister = factoryProductionStat.productRegister;
		int[] consumeRegister = factoryProductionStat.consumeRegister;
		long powerGen = 0L;
		long powerCon = 0L;
		long powerDis = 0L;
		long powerCha = 0L;
		long energyUsed = 0L;
		float animSpeed = 0.016666668f;
		PlanetData planet = factory.planet;
		float windStrength = planet.windStrength;
		float luminosity = planet.luminosity;
		Vector3 normalized = planet.runtimeLocalSunDirection.normalized;
		AnimData[] entityAnimPool = factory.entityAnimPool;
		SignData[] entitySignPool = factory.entitySignPool;
		// Resizes the ratio buffers when they no longer match netPool.
		if (networkServes == null || networkServes.Length != netPool.Length)
		{
			networkServes = new float[netPool.Length];
		}
		if (networkGenerates == null || networkGenerates.Length != netPool.Length)
		{
			networkGenerates = new float[netPool.Length];
		}
		bool useIonLayer = GameMain.history.useIonLayer;
		// Passed to gamma receivers as a flag for every fourth tick.
		bool fourthTick = time % 4 == 0;
		Player mainPlayer = GameMain.mainPlayer;
		Vector3 playerPos = Vector3.zero;
		// The player is charged only when the core is missing more than 10000 energy and the
		// player is on this planet.
		bool chargePlayer = mainPlayer.mecha.coreEnergyCap - mainPlayer.mecha.coreEnergy > 10000.0;
		if (chargePlayer && mainPlayer.planetId == planet.id)
		{
			playerPos = mainPlayer.position;
			chargePlayer = true;
		}
		else
		{
			chargePlayer = false;
		}
		// Taken from the sphere stored by the last RequestDysonSpherePower; 0 when there is none.
		float energyRespCoef = ((dysonSphere != null) ? dysonSphere.energyRespCoef : 0f);
		for (int i = 1; i < netCursor; i++)
		{
			PowerNetwork powerNetwork = netPool[i];
			if (powerNetwork == null || powerNetwork.id != i)
			{
				continue;
			}
			List<int> consumers = powerNetwork.consumers;
			int count = consumers.Count;
			long netRequired = 0L;
			for (int j = 0; j < count; j++)
			{
				long requiredEnergy = consumerPool[consumers[j]].requiredEnergy;
				netRequired += requiredEnergy;
				powerCon += requiredEnergy;
			}
			foreach (PowerNetworkStructures.Node node in powerNetwork.nodes)
			{
				int id = node.id;
				if (nodePool[id].id != id || !nodePool[id].isCharger)
				{
					continue;
				}
				// The power point is pulled 1.2% toward the origin, and 64.05 is about 8², so a
				// charger with a cover radius under 15 draws working energy only when the player
				// is within about 8 units.
				if (chargePlayer)
				{
					float dx = nodePool[id].powerPoint.x * 0.988f - playerPos.x;
					float dy = nodePool[id].powerPoint.y * 0.988f - playerPos.y;
					float dz = nodePool[id].powerPoint.z * 0.988f - playerPos.z;
					if (nodePool[id].coverRadius < 15f && dx * dx + dy * dy + dz * dz <= 64.05)
					{
						nodePool[id].requiredEnergy = nodePool[id].workEnergyPerTick;
					}
					else
					{
						nodePool[id].requiredEnergy = nodePool[id].idleEnergyPerTick;
					}
				}
				else
				{
					nodePool[id].requiredEnergy = nodePool[id].idleEnergyPerTick;
				}
				long chargerEnergy = nodePool[id].requiredEnergy;
				netRequired += chargerEnergy;
				powerCon += chargerEnergy;
			}
			long supply = 0L;
			List<int> exchangers = powerNetwork.exchangers;
			int excCount = exchangers.Count;
			long excOutputDone = 0L;
			long excInputDone = 0L;
			int excId = 0;
			long excInputCap = 0L;
			long excOutputCap = 0L;
			bool excInput = false;
			bool excOutput = false;
			for (int k = 0; k < excCount; k++)
			{
				excId = exchangers[k];
				excPool[excId].StateUpdate();
				excPool[excId].BeltUpdate(factory);
				// Exchanger state 1 or more means it takes in energy, -1 or less means it gives
				// energy out; in between it does neither and its capacity is zeroed.
				excInput = excPool[excId].state >= 1f;
				excOutput = excPool[excId].state <= -1f;
				if (!excInput && !excOutput)
				{
					excPool[excId].capacityCurrentTick = 0L;
					excPool[excId].curEnergyPerTick = 0L;
				}
				int entityId = excPool[excId].entityId;
				// Example: state -1 gives time 0 and state 1 gives the full working_length, capped
				// at 3.99.
				float animTime = (excPool[excId].state + 1f) * entityAnimPool[entityId].working_length * 0.5f;
				if (animTime >= 3.99f)
				{
					animTime = 3.99f;
				}
				entityAnimPool[entityId].time = animTime;
				entityAnimPool[entityId].state = 0u;
				entityAnimPool[entityId].power = (float)excPool[excId].curPoolEnergy / (float)excPool[excId].poolMaxEnergy;
				if (excOutput)
				{
					excOutputCap += excPool[excId].OutputCap();
					// Exchangers are handled before generators and supply starts at 0, so at this
					// point supply equals the summed exchanger output capacity.
					supply = excOutputCap;
				}
				else if (excInput)
				{
					excInputCap += excPool[excId].InputCap();
				}
			}
			List<int> generators = powerNetwork.generators;
			int genCount = generators.Count;
			int genId = 0;
			for (int l = 0; l < genCount; l++)
			{
				genId = generators[l];
				if (genPool[genId].wind)
				{
					supply += genPool[genId].EnergyCap_Wind(windStrength);
					continue;
				}
				if (genPool[genId].photovoltaic)
				{
					supply += genPool[genId].EnergyCap_PV(normalized.x, normalized.y, normalized.z, luminosity);
					continue;
				}
				if (genPool[genId].gamma)
				{
					supply += genPool[genId].EnergyCap_Gamma(energyRespCoef);
					continue;
				}
				long fuelCap = genPool[genId].EnergyCap_Fuel();
				supply += fuelCap;
				// Fuel generators show sign 8 when they have no capacity this tick, otherwise sign
				// 0.
				entitySignPool[genPool[genId].entityId].signType = ((fuelCap > 0) ? 0u : 8u);
			}
			// The generation statistic leaves out exchanger output.
			powerGen += supply - excOutputCap;
			long surplus = supply - netRequired;
			powerNetwork.energyStored = 0L;
			List<int> accumulators = powerNetwork.accumulators;
			int accCount = accumulators.Count;
			long accCharged = 0L;
			long accDischarged = 0L;
			int accId = 0;
			// With surplus, accumulators charge in list order, so earlier ones are filled first
			// from what is left.
			if (surplus >= 0)
			{
				for (int m = 0; m < accCount; m++)
				{
					accId = accumulators[m];
					accPool[accId].curPower = 0L;
					long accInput = accPool[accId].InputCap();
					if (accInput > 0)
					{
						accInput = ((accInput < surplus) ? accInput : surplus);
						accPool[accId].curEnergy += accInput;
						accPool[accId].curPower = accInput;
						surplus -= accInput;
						accCharged += accInput;
						powerCha += accInput;
					}
					powerNetwork.energyStored += accPool[accId].curEnergy;
					int accEntityId = accPool[accId].entityId;
					entityAnimPool[accEntityId].state = (uint)((accPool[accId].curEnergy > 1) ? 1 : 0);
					// The ×100 makes any accumulator at least 1% full show power 1.
					entityAnimPool[accEntityId].power = Mathf.Clamp01((float)accPool[accId].curEnergy / (float)accPool[accId].maxEnergy * 100f);
				}
			}
			else
			{
				// On deficit surplus stays negative, so exchangers take no input below.
				long deficit = -surplus;
				for (int n = 0; n < accCount; n++)
				{
					accId = accumulators[n];
					accPool[accId].curPower = 0L;
					long accOutput = accPool[accId].OutputCap();
					if (accOutput > 0)
					{
						accOutput = ((accOutput < deficit) ? accOutput : deficit);
						accPool[accId].curEnergy -= accOutput;
						accPool[accId].curPower = -accOutput;
						deficit -= accOutput;
						accDischarged += accOutput;
						powerDis += accOutput;
					}
					powerNetwork.energyStored += accPool[accId].curEnergy;
					int accEntityId = accPool[accId].entityId;
					entityAnimPool[accEntityId].state = (uint)((accPool[accId].curEnergy > 1) ? 1 : 0);
					entityAnimPool[accEntityId].power = Mathf.Clamp01((float)accPool[accId].curEnergy / (float)accPool[accId].maxEnergy * 100f);
				}
			}
			// Example: surplus 300 against 1000 of input capacity gives a ratio of 0.3. A negative
			// surplus gives a negative ratio, and the loop then skips input.
			double inputRatio = ((surplus < excInputCap) ? ((double)surplus / (double)excInputCap) : 1.0);
			for (int inIdx = 0; inIdx < excCount; inIdx++)
			{
				excId = exchangers[inIdx];
				excInput = excPool[excId].state >= 1f;
				if (excInput && inputRatio >= 0.0)
				{
					// Adding 0.99999 before truncation rounds fractions up. Example: 0.3 × 333 =
					// 99.9 becomes 100, while 0.3 × 500 = 150 stays 150.
					long inputShare = (long)(inputRatio * (double)excPool[excId].capacityCurrentTick + 0.99999);
					long maxInputEnergy = ((surplus < inputShare) ? surplus : inputShare);
					long inputDone = excPool[excId].InputUpdate(maxInputEnergy, entityAnimPool, productRegister, consumeRegister);
					surplus -= inputDone;
					excInputDone += inputDone;
					powerCha += inputDone;
				}
				else
				{
					excPool[excId].curEnergyPerTick = 0L;
				}
			}
			// The energy to take from exchanger output and generators. Example: supply 1000,
			// demand 600, accumulators charging 300 and exchanger input 100 give remaining = 600 +
			// 300 + 100 = 1000. On deficit it is the whole supply.
			long remaining = ((supply < netRequired + excInputDone) ? (supply + accCharged + excInputDone) : (netRequired + accCharged + excInputDone));
			double outputRatio = ((remaining < excOutputCap) ? ((double)remaining / (double)excOutputCap) : 1.0);
			for (int outIdx = 0; outIdx < excCount; outIdx++)
			{
				excId = exchangers[outIdx];
				excOutput = excPool[excId].state <= -1f;
				if (excOutput)
				{
					long outputShare = (long)(outputRatio * (double)excPool[excId].capacityCurrentTick + 0.99999);
					long maxOutputEnergy = ((remaining < outputShare) ? remaining : outputShare);
					long outputDone = excPool[excId].OutputUpdate(maxOutputEnergy, entityAnimPool, productRegister, consumeRegister);
					excOutputDone += outputDone;
					powerDis += outputDone;
					remaining -= outputDone;
				}
			}
			powerNetwork.energyCapacity = supply - excOutputCap;
			powerNetwork.energyRequired = netRequired;
			// Served energy is capped at demand; supply here includes exchanger output capacity.
			powerNetwork.energyServed = ((supply + accDischarged < netRequired) ? (supply + accDischarged) : netRequired);
			powerNetwork.energyAccumulated = accCharged - accDischarged;
			powerNetwork.energyExchanged = excInputDone - excOutputDone;
			// From here supply and demand include accumulator flows, so the ratios reflect all
			// sources and sinks.
			supply += accDischarged;
			netRequired += accCharged;
			energyUsed += ((supply > netRequired) ? netRequired : supply);
			// Exchanger output beyond demand is taken off the input added to demand below.
			long overflow = ((excOutputDone > netRequired) ? (excOutputDone - netRequired) : 0);
			double consumerRatio = ((supply >= netRequired) ? 1.0 : ((double)supply / (double)netRequired));
			netRequired += excInputDone - overflow;
			supply -= excOutputDone;
			// Example: supply 2000 against an adjusted demand of 1000 gives 0.5, so each generator
			// delivers half its capacity.
			double generatorRatio = ((supply > netRequired) ? ((double)netRequired / (double)supply) : 1.0);
			powerNetwork.consumerRatio = consumerRatio;
			powerNetwork.generaterRatio = generatorRatio;
			// Both ratios are 0 when nothing feeds the network: no supply, no stored energy and no
			// exchanger output.
			float serveRatio = ((supply > 0 || powerNetwork.energyStored > 0 || excOutputDone > 0) ? ((float)consumerRatio) : 0f);
			float generateRatio = ((supply > 0 || powerNetwork.energyStored > 0 || excOutputDone > 0) ? ((float)generatorRatio) : 0f);
			networkServes[i] = serveRatio;
			networkGenerates[i] = generateRatio;
			float animPower = 0f;
			for (int genIdx = 0; genIdx < genCount; genIdx++)
			{
				genId = generators[genIdx];
				long genEnergy = 0L;
				float workSpeed = 1f;
				// Generators holding a product feed no power. Any generator that is neither wind
				// nor photovoltaic pays for its share through GenEnergyByFuel.
				if (remaining > 0 && genPool[genId].productId == 0)
				{
					long genShare = (long)(generatorRatio * (double)genPool[genId].capacityCurrentTick + 0.99999);
					genEnergy = ((remaining < genShare) ? remaining : genShare);
					if (genEnergy > 0)
					{
						remaining -= genEnergy;
						if (!genPool[genId].wind && !genPool[genId].photovoltaic)
						{
							genPool[genId].GenEnergyByFuel(genEnergy, consumeRegister);
							workSpeed = 2f;
						}
					}
				}
				int genEntityId = genPool[genId].entityId;
				if (genPool[genId].wind)
				{
					workSpeed = 0.7f;
					entityAnimPool[genEntityId].Step2((uint)((entityAnimPool[genEntityId].power > 0.1f || genEnergy > 0) ? 1 : 0), animSpeed, windStrength, workSpeed);
				}
				else if (genPool[genId].gamma)
				{
					genPool[genId].GameTick_Gamma(useIonLayer, fourthTick, factory, productRegister, consumeRegister);
					entityAnimPool[genEntityId].time += animSpeed;
					if (entityAnimPool[genEntityId].time > 1f)
					{
						entityAnimPool[genEntityId].time--;
					}
					entityAnimPool[genEntityId].power = (float)((double)genPool[genId].capacityCurrentTick / (double)genPool[genId].genEnergyPerTick);
					entityAnimPool[genEntityId].state = (uint)(((genPool[genId].productId > 0) ? 2 : 0) + ((genPool[genId].catalystPoint > 0) ? 1 : 0));
					// With a catalyst working_length moves toward 1, since 0.99 × 1 + 0.01 = 1;
					// without one it decays toward 0.
					entityAnimPool[genEntityId].working_length = entityAnimPool[genEntityId].working_length * 0.99f + ((genPool[genId].catalystPoint > 0) ? 0.01f : 0f);
				}
				else if (genPool[genId].fuelMask > 1)
				{
					// Animation power moves 2% per tick toward 1 while producing and toward 0 when
					// idle.
					animPower = (float)((double)entityAnimPool[genEntityId].power * 0.98 + 0.02 * ((genEnergy > 0) ? 1 : 0));
					if (genEnergy > 0 && animPower < 0f)
					{
						animPower = 0f;
					}
					entityAnimPool[genEntityId].Step2((uint)((entityAnimPool[genEntityId].power > 0.1f || genEnergy > 0) ? 1 : 0), animSpeed, animPower, workSpeed);
				}
				else
				{
					// Animation power moves toward the fraction of rated output delivered, with a
					// floor of 0.2 while producing.
					animPower = (float)((double)entityAnimPool[genEntityId].power * 0.98 + 0.02 * (double)genEnergy / (double)genPool[genId].genEnergyPerTick);
					if (genEnergy > 0 && animPower < 0.2f)
					{
						animPower = 0.2f;
					}
					entityAnimPool[genEntityId].Step2((uint)((entityAnimPool[genEntityId].power > 0.1f || genEnergy > 0) ? 1 : 0), animSpeed, animPower, workSpeed);
				}
			}
		}
		factoryProductionStat.powerGenRegister = powerGen;
		factoryProductionStat.powerConRegister = powerCon;
		factoryProductionStat.powerDisRegister = powerDis;
		factoryProductionStat.powerChaRegister = powerCha;
		// The four registers above are overwritten each tick, while consumption keeps adding up.
		factoryProductionStat.energyConsumption += energyUsed;
		// Consumer signs: network 0 gets 1, a consumer ratio under 0.1 gets 2, under 0.5 gets 3,
		// and otherwise 0.
		if (isActive)
		{
			for (int netIdx = 0; netIdx < netCursor; netIdx++)
			{
				PowerNetwork activeNetwork = netPool[netIdx];
				if (activeNetwork == null || activeNetwork.id != netIdx)
				{
					continue;
				}
				List<int> netConsumers = activeNetwork.consumers;
				int consumerCount = netConsumers.Count;
				if (netIdx == 0)
				{
					for (int j = 0; j < consumerCount; j++)
					{
						entitySignPool[consumerPool[netConsumers[j]].entityId].signType = 1u;
					}
				}
				else if (activeNetwork.consumerRatio < 0.10000000149011612)
				{
					for (int j = 0; j < consumerCount; j++)
					{
						entitySignPool[consumerPool[netConsumers[j]].entityId].signType = 2u;
					}
				}
				else if (activeNetwork.consumerRatio < 0.5)
				{
					for (int j = 0; j < consumerCount; j++)
					{
						entitySignPool[consumerPool[netConsumers[j]].entityId].signType = 3u;
					}
				}
				else
				{
					for (int j = 0; j < consumerCount; j++)
					{
						entitySignPool[consumerPool[netConsumers[j]].entityId].signType = 0u;
					}
				}
			}
		}
		EntityData[] entityPool = factory.entityPool;
		for (int nodeIdx = 1; nodeIdx < nodeCursor; nodeIdx++)
		{
			if (nodePool[nodeIdx].id != nodeIdx)
			{
				continue;
			}
			int nodeEntityId = nodePool[nodeIdx].entityId;
			int networkId = nodePool[nodeIdx].networkId;
			if (nodePool[nodeIdx].isCharger)
			{
				// Positive only when the charger chose working energy this tick.
				int extraEnergy = nodePool[nodeIdx].requiredEnergy - nodePool[nodeIdx].idleEnergyPerTick;
				float nodeServe = networkServes[networkId];
				if (nodePool[nodeIdx].coverRadius < 15f)
				{
					entityAnimPool[nodeEntityId].StepPoweredClamped(nodeServe, animSpeed, (uint)((extraEnergy > 0) ? 2 : 1));
				}
				else
				{
					entityAnimPool[nodeEntityId].StepPoweredClamped2(nodeServe, animSpeed, (uint)((extraEnergy > 0) ? 2 : 1));
				}
				// Energy reaches the player only once the animation has reached state 2.
				if (extraEnergy <= 0 || entityAnimPool[nodeEntityId].state != 2)
				{
					continue;
				}
				// The extra energy is scaled by the network's serve ratio. Example: 1000 extra at
				// ratio 0.5 gives the core 500, clamped to its capacity.
				extraEnergy = (int)(nodeServe * (float)extraEnergy);
				mainPlayer.mecha.coreEnergy += extraEnergy;
				mainPlayer.mecha.MarkEnergyChange(2, extraEnergy);
				if (mainPlayer.mecha.coreEnergy > mainPlayer.mecha.coreEnergyCap)
				{
					mainPlayer.mecha.coreEnergy = mainPlayer.mecha.coreEnergyCap;
				}
			}
			else if (entityPool[nodeEntityId].powerGenId == 0 && entityPool[nodeEntityId].powerAccId == 0 && entityPool[nodeEntityId].powerExcId == 0)
			{
				float nodeServe = networkServes[networkId];
				entityAnimPool[nodeEntityId].Step2((uint)((nodeServe > 0.1f) ? 1 : 0), animSpeed, (float)((double)entityAnimPool[nodeEntityId].power * 0.97 + 0.03 * (double)nodeServe), 0.4f);
			}
		}
	}

	/// <summary>
	/// Only slots 0 to 3 of a live exchanger accept a nonzero belt.
	/// </summary>
	public void SetExchangerBelt(int excId, int beltId, int slot, bool isOutput)
	{
		if (slot >= 0 && slot <= 3 && excId != 0 && excPool[excId].id == excId && beltId != 0)
		{
			excPool[excId].AlterBelt(slot, beltId, isOutput);
		}
	}

	/// <summary>
	/// Every slot that holds the removed belt is cleared, so one belt in two slots is freed from
	/// both.
	/// </summary>
	public void DisconnectToExchanger(int excId, int removingBeltId)
	{
		if (excId == 0 || excPool[excId].id != excId || removingBeltId == 0)
		{
			return;
		}
		if (excPool[excId].belt0 == removingBeltId)
		{
			excPool[excId].AlterBelt(0, 0, isOutput: false);
		}
		if (excPool[excId].belt1 == removingBeltId)
		{
			excPool[excId].AlterBelt(1, 0, isOutput: false);
		}
		if (excPool[excId].belt2 == removingBeltId)
		{
			excPool[excId].AlterBelt(2, 0, isOutput: false);
		}
		if (excPool[excId].belt3 == removingBeltId)
		{
			excPool[excId].AlterBelt(3, 0, isOutput: false);
		}
	}

	/// <summary>
	/// Shows each pool's capacity, cursor and recycle stack in the debug GUI.
	/// </summary>
	public void DebugGUI()
	{
		DGUI.Pool("Nodes", nodePool, nodeCapacity, nodeCursor, nodeRecycle, 0, nodeRecycleCursor);
		DGUI.Pool("Generators", genPool, genCapacity, genCursor, genRecycle, 0, genRecycleCursor);
		DGUI.Pool("Consumers", consumerPool, consumerCapacity, consumerCursor, consumerRecycle, 0, consumerRecycleCursor);
		DGUI.Pool("Accumulators", accPool, accCapacity, accCursor, accRecycle, 0, accRecycleCursor);
		DGUI.Pool("ExChangers", excPool, excCapacity, excCursor, excRecycle, 0, excRecycleCursor);
		DGUI.Pool("Networks", netPool, netCapacity, netCursor, netRecycle, 0, netRecycleCursor);
	}

	/// <summary>
	/// Draws links lifted 1% away from the origin: green when either end has a generator, yellow
	/// when either has an accumulator, cyan otherwise. A red line runs to each consumer plug.
	/// </summary>
	public void DrawDebugLine()
	{
		for (int i = 1; i < netCursor; i++)
		{
			PowerNetwork powerNetwork = netPool[i];
			if (powerNetwork == null || powerNetwork.id != i)
			{
				continue;
			}
			foreach (PowerNetworkStructures.Node node in powerNetwork.nodes)
			{
				Vector3 from = new Vector3(node.x, node.y, node.z);
				from *= 1.01f;
				foreach (PowerNetworkStructures.Node conn in node.conns)
				{
					// Each link is listed on both of its ends; only the end with the lower id
					// draws it.
					if (node.id > conn.id)
					{
						continue;
					}
					Vector3 to = new Vector3(conn.x, conn.y, conn.z);
					to *= 1.01f;
					if (node.genId > 0 || conn.genId > 0)
					{
						Debug.DrawLine(from, to, Color.green);
						continue;
					}
					if (node.accId > 0 || conn.accId > 0)
					{
						Debug.DrawLine(from, to, Color.yellow);
						continue;
					}
					Debug.DrawLine(from, to, Color.cyan);
				}
				foreach (int consumer in node.consumers)
				{
					Vector3 plug = consumerPool[consumer].plugPos;
					plug *= 1.005f;
					Debug.DrawLine(from, plug, Color.red);
				}
			}
		}
	}
}
