/*
 * Builds per-frame render data for the logistic drones of one planet's transport. Update walks the
 * working drones of every live station and writes each drone's position and carried item into
 * dronesArr, doubling the array when it is full. Draw then draws droneCount copies of the mecha
 * drone mesh, so it shows only what the last Update wrote.
 */
using System;
using UnityEngine;

public class LogisticDroneRenderer
{
	public PlanetTransport transport;

	public ShipRenderingData[] dronesArr = new ShipRenderingData[16];

	public int droneCount;

	public LogisticDroneRenderer(PlanetTransport _transport)
	{
		this.transport = _transport;
	}

	// keeps the position of each drone in flight, on its arc from its station to the one it flies to and back, with the item it brings home
	public void Update()
	{
		this.droneCount = 0;
		EntityData[] entityPool = this.transport.factory.entityPool;
		for (int i = 1; i < this.transport.stationCursor; i++)
		{
			StationComponent station = this.transport.stationPool[i];
			if (station == null || station.id != i)
			{
				continue;
			}
			for (int j = 0; j < station.workDrones.Count; j++)
			{
				DroneData drone = station.workDrones[j];
				StationComponent end = this.transport.stationPool[drone.endId];
				if (end == null)
				{
					continue;
				}
				Vector3 home = entityPool[station.entityId].pos;
				Vector3 other = entityPool[end.entityId].pos;
				// A zero maxt puts the drone at the far end. f runs from 0 at the home station to
				// 1 at the other station on the way out, and back toward 0 on return.
				float f = (drone.maxt > 0f) ? Mathf.Clamp01(drone.t / drone.maxt) : 1f;
				f = (drone.direction > 0) ? f : (1f - f);
				// The lift above the surface peaks mid-flight at a quarter of the straight
				// distance. Example: stations 100 apart at f 0.5 give 25.
				float height = Vector3.Distance(home, other) * 0.25f * Mathf.Sin(f * 3.1415927f);
				if (this.droneCount == this.dronesArr.Length)
				{
					Array.Resize(ref this.dronesArr, this.droneCount * 2);
				}
				// The direction is slerped between the two stations, and the radius is the home
				// station's radius plus 8 plus the lift.
				this.dronesArr[this.droneCount].pos = Vector3.Slerp(home, other, f).normalized * (home.magnitude + 8f + height);
				this.dronesArr[this.droneCount].itemId = (drone.direction > 0) ? 0 : drone.itemId;
				this.droneCount++;
			}
		}
	}

	public void Draw()
	{
		for (int i = 0; i < this.droneCount; i++)
		{
			Graphics.DrawMesh(Configs.builtin.mechaDroneMesh, this.dronesArr[i].pos, Quaternion.LookRotation(this.dronesArr[i].pos.normalized), Configs.builtin.mechaDroneMat, 0);
		}
	}
}
