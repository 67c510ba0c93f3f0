/*
 * Looks up stars and planets by id, and on each UpdatePoses call moves every planet and copies its
 * positions, rotations and radius into astroPoses, indexed by planet id.
 */
using System;
using UnityEngine;

public class GalaxyData
{
	public StarData StarById(int starId)
	{
		// Star ids start at 1, so id 1 is stars[0]; 0 or out-of-range ids give null.
		int num = starId - 1;
		if (this.stars == null || num < 0 || num >= this.stars.Length)
		{
			return null;
		}
		return this.stars[num];
	}

	public PlanetData PlanetById(int planetId)
	{
		// A planet id is the star id times 100 plus a 1-based planet number: 203 gives
		// stars[1].planets[2].
		StarData starData = this.StarById(planetId / 100);
		int num = planetId % 100 - 1;
		if (starData == null || num < 0 || num >= starData.planetCount)
		{
			return null;
		}
		return starData.planets[num];
	}

	public void UpdatePoses(double time)
	{
		for (int i = 0; i < this.starCount; i++)
		{
			StarData starData = this.stars[i];
			for (int j = 0; j < starData.planetCount; j++)
			{
				PlanetData planetData = starData.planets[j];
				planetData.UpdateRuntimePose(time);
				this.astroPoses[planetData.id].uPos = planetData.uPosition;
				this.astroPoses[planetData.id].uPosNext = planetData.uPositionNext;
				this.astroPoses[planetData.id].uRot = planetData.runtimeRotation;
				this.astroPoses[planetData.id].uRotNext = planetData.runtimeRotationNext;
				this.astroPoses[planetData.id].uRadius = planetData.realRadius;
			}
		}
	}

	public int seed;

	public int starCount;

	public StarData[] stars;

	public int birthStarId;

	public int birthPlanetId;

	public AstroPose[] astroPoses;

	public StarGraphNode[] graphNodes;
}
