/*
 * Each frame regenerates a cloud of points from a time-based seed and draws it. RandomPoses starts
 * several random walkers at the origin and gives each one first step. It then lets a random subset
 * step again in rounds, adding each accepted position to points and rejecting any that lands
 * closer than minDist to an existing point. Update thins the list toward targetCnt and colours the
 * remaining points green, then yellow, then red by list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class TestRandomPoses : MonoBehaviour
{
	private void Start()
	{
		this.points = new List<VectorLF3>();
		this.drunk = new List<VectorLF3>();
	}

	private void Update()
	{
		// Ticks divided by 10000 is milliseconds, so the seed, and with it the pattern, changes
		// almost every frame.
		this.RandomPoses((int)(DateTime.Now.Ticks / 10000L));
		// Stride for thinning: with the defaults 512 / 64 = 8, so indices that are multiples of 8
		// are kept.
		int num = this.maxCnt / this.targetCnt;
		int num2 = this.points.Count - 1;
		// Walks from the end so RemoveAt does not shift indices still to be visited, and stops as
		// soon as the count reaches targetCnt, leaving the low indices untouched.
		while (num2 >= 0)
		{
			if (num2 % num != 0)
			{
				this.points.RemoveAt(num2);
			}
			if (this.points.Count <= this.targetCnt)
			{
				break;
			}
			num2--;
		}
		for (int i = 0; i < this.points.Count; i++)
		{
			Color color = Color.white;
			// Position in the list from 0 to 1; the first half lerps green to yellow, the second
			// yellow to red.
			float num3 = (float)i / (float)(this.points.Count - 1);
			if (num3 < 0.5f)
			{
				color = Color.Lerp(Color.green, Color.yellow, num3 * 2f);
			}
			else
			{
				color = Color.Lerp(Color.yellow, Color.red, num3 * 2f - 1f);
			}
			DebugUtils.DebugDrawPoint(this.points[i], 0.5f, color);
		}
	}

	private void RandomPoses(int seed)
	{
		this.points.Clear();
		this.drunk.Clear();
		System.Random random = new System.Random(seed);
		// Drawn first, so the walker count also follows from the seed.
		double num = random.NextDouble();
		this.points.Add(VectorLF3.zero);
		int num2 = 6;
		int num3 = 8;
		if (num2 < 1)
		{
			num2 = 1;
		}
		if (num3 < 1)
		{
			num3 = 1;
		}
		// Walker count is in [6, 8) before truncation, so it is 6 or 7.
		int num4 = (int)(num * (double)(num3 - num2) + (double)num2);
		for (int i = 0; i < num4; i++)
		{
			int num5 = 0;
			// Up to 256 tries per walker; if every try collides, that walker is never created.
			while (num5++ < 256)
			{
				double num6 = random.NextDouble() * 2.0 - 1.0;
				// Rejection sampling inside the unit ball with y squeezed into ±flatten, so step
				// directions lean toward the horizontal plane.
				double num7 = (random.NextDouble() * 2.0 - 1.0) * (double)this.flatten;
				double num8 = random.NextDouble() * 2.0 - 1.0;
				double num9 = random.NextDouble();
				double num10 = num6 * num6 + num7 * num7 + num8 * num8;
				if (num10 <= 1.0)
				{
					// Near-zero samples are skipped because the next step divides by their length.
					if (num10 >= 1E-08)
					{
						double num11 = Math.Sqrt(num10);
						// Dividing by the length turns the sample into a unit direction scaled to
						// a step length in [minStepLength, maxStepLength]; with the defaults both
						// are 7.5, so every step is 7.5 long.
						num9 = (num9 * (this.maxStepLength - this.minStepLength) + this.minStepLength) / num11;
						VectorLF3 vectorLF = new VectorLF3(num6 * num9, num7 * num9, num8 * num9);
						if (!this.CheckCollision(this.points, vectorLF, this.minDist))
						{
							this.drunk.Add(vectorLF);
							this.points.Add(vectorLF);
							if (this.points.Count >= this.maxCnt)
							{
								return;
							}
							break;
						}
					}
				}
			}
		}
		int num12 = 0;
		// Up to 256 rounds; in each, every walker steps from its current position with probability
		// drunkRandom, and an accepted step both moves the walker and adds a point.
		while (num12++ < 256)
		{
			for (int j = 0; j < this.drunk.Count; j++)
			{
				double num13 = random.NextDouble();
				if (num13 <= this.drunkRandom)
				{
					int num14 = 0;
					while (num14++ < 256)
					{
						double num15 = random.NextDouble() * 2.0 - 1.0;
						double num16 = (random.NextDouble() * 2.0 - 1.0) * (double)this.flatten;
						double num17 = random.NextDouble() * 2.0 - 1.0;
						double num18 = random.NextDouble();
						double num19 = num15 * num15 + num16 * num16 + num17 * num17;
						if (num19 <= 1.0)
						{
							if (num19 >= 1E-08)
							{
								double num20 = Math.Sqrt(num19);
								num18 = (num18 * (this.maxStepLength - this.minStepLength) + this.minStepLength) / num20;
								VectorLF3 vectorLF2 = new VectorLF3(this.drunk[j].x + num15 * num18, this.drunk[j].y + num16 * num18, this.drunk[j].z + num17 * num18);
								if (!this.CheckCollision(this.points, vectorLF2, this.minDist))
								{
									this.drunk[j] = vectorLF2;
									this.points.Add(vectorLF2);
									if (this.points.Count >= this.maxCnt)
									{
										return;
									}
									break;
								}
							}
						}
					}
				}
			}
		}
	}

	private bool CheckCollision(List<VectorLF3> pts, VectorLF3 pt, double min_dist)
	{
		// Compares squared distances to avoid a square root; a point exactly minDist away is not a
		// collision, and an empty list never collides.
		double num = min_dist * min_dist;
		foreach (VectorLF3 vectorLF in pts)
		{
			double num2 = pt.x - vectorLF.x;
			double num3 = pt.y - vectorLF.y;
			double num4 = pt.z - vectorLF.z;
			double num5 = num2 * num2 + num3 * num3 + num4 * num4;
			if (num5 < num)
			{
				return true;
			}
		}
		return false;
	}

	private List<VectorLF3> points;

	private List<VectorLF3> drunk;

	public int targetCnt = 64;

	public int maxCnt = 512;

	public double minDist = 2.5;

	public double minStepLength = 7.5;

	public double maxStepLength = 7.5;

	public double drunkRandom = 0.5;

	public double flatten = 0.2;
}
