/*
 * Sends the mecha's drones to pending prebuilds near the player and advances them every tick.
 * GameTick calls Prepare to cache the planet, the factory and a lifted player position. On some
 * ticks UpdateTargets then launches one idle drone at the nearest unclaimed prebuild, and
 * UpdateDrones steps each active drone. When a drone arrives, its build is completed and the drone
 * either chains to another prebuild or returns. The serving set holds the signed ids already
 * claimed, so that UpdateTargets and FindNext skip them; ReloadStates rebuilds this set after a
 * load.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class MechaDroneLogic
{
	public MechaDroneLogic(Player _player)
	{
		this.player = _player;
		this.serving = new HashSet<int>();
	}

    public void ReloadStates()
    {
		this.Prepare();
		this.serving.Clear();
		MechaDrone[] array = this.player.mecha.drones;
		int num = this.player.mecha.droneCount;
		for (int i = 0; i < num; i++)
        {
			// Claims are rebuilt only from drones that are mid-flight with a target.
			if (array[i].stage > 0 && array[i].targetObject != 0)
            {
				this.serving.Add(array[i].targetObject);
            }
        }
    }

	private Vector3 _obj_pos(int buildingId)
	{
		if (buildingId > 0) return this.factory.entityPool[buildingId].pos;
		if (buildingId < 0) return this.factory.prebuildPool[-buildingId].pos;
        return Vector3.zero;
	}

	private Vector3 _obj_hpos(int buildingId)
    {
		// Returns the hover point for a drone: the object's position pushed outward from the
		// planet centre by its selection height plus 1. An id of 0 or a zero protoId gives
		// Vector3.zero, and a missing prototype gives the bare position.
		if (buildingId == 0) return Vector3.zero;
		Vector3 vector = Vector3.zero;
		int num = 0;
		if (buildingId > 0) {
			vector = this.factory.entityPool[buildingId].pos;
			num = this.factory.entityPool[buildingId].protoId;
		} else if (buildingId < 0) {
			vector = this.factory.prebuildPool[-buildingId].pos;
			num = this.factory.prebuildPool[-buildingId].protoId;
		}
		if (num == 0) return Vector3.zero;
		ItemProto itemProto = LDB.items.Select(num);
		if (itemProto == null) return vector;
		return vector + vector.normalized * (itemProto.prefabDesc.selectSize.y + 1);
    }

	private bool Prepare()
	{
		this.planet = this.player.planetData;
		this.factory = this.player.factory;
		this.playerPos = this.player.position;
		// Lifts the player position 2.8 units outward along its radius; drones launch from this
		// point and return to it.
		this.playerPos = playerPos.normalized * (playerPos.magnitude + 2.8f);
		// The threshold is half the squared planet radius. For a radius of 200 it is 20000, so
		// only objects farther than about 141.4 from the centre can become targets.
		this.sqrMinBuildAlt = (planet != null) ? (planet.realRadius * planet.realRadius * 0.5f) : (1);
		if (this.factory == null)
		{
			this.serving.Clear();
			return false;
		}
		return true;
	}

	private void UpdateTargets()
	{
		PrebuildData[] prebuildPool = this.factory.prebuildPool;
		float num = this.player.mecha.buildArea * this.player.mecha.buildArea;
		float num2 = num;
		int num3 = 0;
		Vector3 vector = Vector3.zero;
		int nextId_prebuildId = 1;
		while (nextId_prebuildId < this.factory.prebuildCursor)
        {
			// A slot is live only when its stored id equals its index.
			if (prebuildPool[nextId_prebuildId].id != nextId_prebuildId) {
                nextId_prebuildId++;
                continue;
            }
			int buildingId = -nextId_prebuildId;
			Vector3 vector2 = this._obj_pos(buildingId);
			vector = vector2 - this.playerPos;
			float num5 = vector.sqrMagnitude;
			// num2 starts at buildArea squared and shrinks with each better match, so the scan
			// keeps the nearest unclaimed prebuild within range. Because the test uses <=, a later
			// slot wins a tie.
			if (vector2.sqrMagnitude > this.sqrMinBuildAlt
				&& num5 <= num2
				&& !this.serving.Contains(buildingId))
            {
				num2 = num5;
				num3 = buildingId;
            }
            nextId_prebuildId++;
        }
		// At most one drone launches per call, and only while core energy exceeds the launch cost.
		// That cost is taken from coreEnergy and recorded at index 8.
		if (this.player.mecha.coreEnergy > this.player.mecha.droneEjectEnergy && num3 != 0)
		{
			MechaDrone[] array = this.player.mecha.drones;
			int num7 = this.player.mecha.droneCount;
			int droneCursor = 0;
			while (droneCursor < num7)
			{
				if (array[droneCursor].stage == 0)
				{
					array[droneCursor].stage = 1;
					array[droneCursor].targetObject = num3;
					array[droneCursor].movement = this.player.mecha.droneMovement;
					array[droneCursor].position = this.playerPos;
					array[droneCursor].target = this._obj_hpos(num3);
					// The launch point sits 4.5 above the lifted player position, pushed 1.5
					// toward the target plus a random offset inside the unit sphere, so that
					// drones spread apart.
					array[droneCursor].initialVector = this.playerPos + this.playerPos.normalized * 4.5f + ((array[droneCursor].target - array[droneCursor].position).normalized + UnityEngine.Random.insideUnitSphere) * 1.5f;
					array[droneCursor].forward = array[droneCursor].initialVector;
					array[droneCursor].progress = 0f;
					serving.Add(num3);
					this.player.mecha.coreEnergy -= this.player.mecha.droneEjectEnergy;
					this.player.mecha.energyChanges[8] -= this.player.mecha.droneEjectEnergy;
					break;
				}
				droneCursor++;
			}
		}
	}

	private void UpdateDrones(float dt)
	{
		MechaDrone[] array = this.player.mecha.drones;
		int num = this.player.mecha.droneCount;
		Mecha mecha = this.player.mecha;
		double droneEnergyPerMeter = mecha.droneEnergyPerMeter;
		PrebuildData[] prebuildPool = this.factory.prebuildPool;
		for (int i = 0; i < num; i++)
		{
			if (array[i].stage == 0) continue;
			// The core energy and its drone record slot are passed by reference, so drones draw
			// from the shared core in array order.
			int num2 = array[i].Update(prebuildPool, this.playerPos, dt, ref mecha.coreEnergy, ref mecha.energyChanges[8], droneEnergyPerMeter);
			if (num2 == 1 && array[i].targetObject < 0)
			{
				this.Build(-array[i].targetObject);
			}
			// Both arrival (1) and a vanished target (-1) release the claim and spend a hop. With
			// droneMovement 3, a drone handles up to three targets before it returns.
			if (num2 != 0)
			{
				this.serving.Remove(array[i].targetObject);
				array[i].movement--;
				if (array[i].movement < 0) array[i].movement = 0;
				Vector3 vector;
				int num3;
				// A chained drone goes straight to stage 2 from its current position and skips the
				// launch arc.
				if (array[i].movement > 0 && this.FindNext(array[i].position, out vector, out num3))
				{
					array[i].stage = 2;
					array[i].targetObject = num3;
					array[i].target = vector;
					this.serving.Add(num3);
				}
				else
				{
					array[i].stage = 3;
					array[i].targetObject = 0;
				}
			}
		}
	}

	public void GameTick(long time, float dt)
	{
		bool flag = false;
		// Target scans run every num ticks, between 2 and 10. Three drones give 80/4 + 1 = 21,
		// capped to 10; nine drones give 9; 49 or more give 2.
		int num = (int)(80f / (this.player.mecha.droneCount + 1) + 1f);
		if (num > 10)
		{
			num = 10;
		}
		else
		{
			if (num < 2)
			{
				num = 2;
			}
		}
		if (time % num == 0L)
		{
			flag = true;
		}
		// Without a factory, Prepare fails and clears the claims, so neither targeting nor drone
		// movement runs this tick.
		if (this.Prepare())
		{
			if (flag)
			{
				this.UpdateTargets();
			}
			this.UpdateDrones(dt);
		}
	}

	private bool FindNext(Vector3 currPos, out Vector3 foundPos, out int targetId)
	{
		foundPos = currPos;
		targetId = 0;
		PrebuildData[] array = this.factory.prebuildPool;
		float num = this.player.mecha.buildArea * this.player.mecha.buildArea;
		float num2 = num;
		int num3 = 0;
		Vector3 vector = Vector3.zero;
		Vector3 vector2 = Vector3.zero;
		for (int i = 1; i < this.factory.prebuildCursor; i++)
		{
			if (array[i].id == i)
			{
				int num4 = -i;
				Vector3 vector3 = this._obj_pos(num4);
				vector = vector3 - currPos;
				vector2 = vector3 - this.playerPos;
				float num6 = vector.sqrMagnitude;
				// Unlike UpdateTargets, nearness is measured from the drone, while build range is
				// still measured from the player.
				if (vector3.sqrMagnitude > this.sqrMinBuildAlt && vector2.sqrMagnitude <= num && num6 <= num2 && !this.serving.Contains(num4))
				{
					num2 = num6;
					num3 = num4;
				}
			}
		}
		if (num3 != 0)
		{
			targetId = num3;					 
			foundPos = this._obj_hpos(targetId);
			return true;
		}
		return false;
	}

	private void Build(int prebuildId)
	{
		if (this.player.factory != null)
		{
			this.player.factory.BuildFinally(this.player, prebuildId);
		}
	}

	private void Destruct(int entityId)
	{
	}

	public Player player;
	public PlanetFactory factory;
	public PlanetData planet;
	private Vector3 playerPos;
	private float sqrMinBuildAlt;
	public HashSet<int> serving;
}
