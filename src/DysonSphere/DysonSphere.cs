/*
 * Keeps every Dyson structure around one star: a swarm, up to ten orbital layers indexed two ways,
 * a pool of construction rockets, a short list of auto-picked nodes and a pool of per-node render
 * records mirrored in a GPU buffer. Init must run first. It sizes the arrays, derives per-piece
 * energy output and orbit limits from the star, and creates the swarm and renderers. After it,
 * either ResetNew seeds a fresh sphere with one layer or Import restores a saved one. Each tick,
 * BeforeGameTick totals energy from the swarm and every layer, then GameTick advances the layers,
 * refreshes and uploads the render records, moves the rockets and ticks the swarm. Rockets that
 * reach their node slot call ConstructSp, which pushes build progress into the segment renderer.
 */
using System;
using System.IO;
using UnityEngine;

public class DysonSphere
{
    /// <summary>
    /// Static masks shared by every instance. DrawModel and DrawPost pass them to the shaders and
    /// to the swarm and layer renderers. The default of -1 has every bit set.
    /// </summary>
    public static int renderMaskS = -1;
    public static int renderMaskL = -1;

	public DysonSphere()
	{
	}

	/// <summary>
	/// Ratio of generated to requested energy for the current tick, capped at 1. For example, 500
	/// generated against 1000 requested gives 0.5, and 1500 against 1000 gives 1. It returns 0 when
	/// either counter is zero, so a zero request never reaches the division.
	/// </summary>
	public float energyRespCoef
	{
		get
		{
			if (this.energyGenCurrentTick == 0L || this.energyReqCurrentTick == 0L)
			{
				return 0f;
			}

			double result = (double) this.energyGenCurrentTick / (double) this.energyReqCurrentTick;

			return result > 1.0 ? 1f : ((float) result);
		}
	}

	public long energyGenCurrentTick_Swarm
	{
		get
		{
			// Set each tick in BeforeGameTick to sailCount times energyGenPerSail.
			return this.swarm.energyGenCurrentTick;
		}
	}

	public long energyGenCurrentTick_Layers
	{
		get
		{
			long total = 0L;
			// Starts at 1 because slot 0 of layersIdBased is never a layer id.
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				if (this.layersIdBased[i] != null)
				{
					total += this.layersIdBased[i].energyGenCurrentTick;
				}
			}
			return total;
		}
	}

	public int totalNodeCount
	{
		get
		{
			int count = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				// A layer counts only if its stored id equals its slot, the same liveness test
				// that GetLayer and LayerExist use.
				if (this.layersIdBased[i] != null && this.layersIdBased[i].id == i)
				{
					count += this.layersIdBased[i].nodeCount;
				}
			}
			return count;
		}
	}

	public int totalStructurePoint
	{
		get
		{
			// Sums the maximum structure points of every live node and frame on live layers;
			// shells add nothing. Pools are walked from 1 up to their cursors, and an entry is
			// live only when its id matches its index.
			int total = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
				if (dysonSphereLayer != null && dysonSphereLayer.id == i)
				{
					for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
					{
						DysonNode dysonNode = dysonSphereLayer.nodePool[j];
						if (dysonNode != null && dysonNode.id == j)
						{
							total += dysonNode.spMax;
						}
					}
					for (int j = 1; j < dysonSphereLayer.frameCursor; j++)
					{
						DysonFrame dysonFrame = dysonSphereLayer.framePool[j];
						if (dysonFrame != null && dysonFrame.id == j)
						{
							total += dysonFrame.spMax;
						}
					}
				}
			}
			return total;
		}
	}

	public int totalConstructedPoint
	{
		get
		{
			// Same walk as totalStructurePoint, but sums the points already built: sp for nodes
			// and spA plus spB for frames. Dividing this total by totalStructurePoint gives the
			// overall build fraction.
			int total = 0;
			for (int i = 1; i < this.layersIdBased.Length; i++)
			{
				DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
				if (dysonSphereLayer != null && dysonSphereLayer.id == i)
				{
					for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
					{
						DysonNode dysonNode = dysonSphereLayer.nodePool[j];
						if (dysonNode != null && dysonNode.id == j)
						{
							total += dysonNode.sp;
						}
					}
					for (int j = 1; j < dysonSphereLayer.frameCursor; j++)
					{
						DysonFrame dysonFrame = dysonSphereLayer.framePool[j];
						if (dysonFrame != null && dysonFrame.id == j)
						{
							total += dysonFrame.spA + dysonFrame.spB;
						}
					}
				}
			}
			return total;
		}
	}

	// just a getter
	public DysonSphereLayer GetLayer(int layerId)
	{
		// Valid ids run from 1 to layersIdBased.Length - 1. Out-of-range ids, empty slots and
		// slots whose layer id no longer matches all return null, so callers only need a null
		// check.
		if (layerId <= 0 || layerId >= layersIdBased.Length)
		{
			return null;
		}
		if (layersIdBased[layerId] == null)
		{
			return null;
		}
		if (layersIdBased[layerId].id != layerId)
		{
			return null;
		}
		return layersIdBased[layerId];
	}

	public bool LayerExist(int layerId)
	{
		// Same three checks as GetLayer, returned as a bool.
		if (layerId <= 0 || layerId >= layersIdBased.Length)
		{
			return false;
		}
		if (layersIdBased[layerId] == null)
		{
			return false;
		}
		if (layersIdBased[layerId].id != layerId)
		{
			return false;
		}
		return true;
	}

	// called when a new dyson sphere is created
	public void Init(GameData _gameData, StarData _starData)
	{
		this.gameData = _gameData;
		this.starData = _starData;

		// The statistics registers come from a factory. Each planet id in firstCreateIds, divided
		// by 100, is compared with this star's id, and the first match supplies the factory index.
		// If nothing matches, factoryIndex stays 0 and factory 0's registers are used.
		ProductionStatistics production = gameData.statistics.production;

		int[] array = production.firstCreateIds;
		int count = array.Length;
		int factoryIndex = 0;
		for (int i = 0; i < count; i++)
		{
			int starId = array[i] / 100;
			if (starData.id == starId)
			{
				factoryIndex = gameData.galaxy.PlanetById(array[i]).factoryIndex;
				break;
			}
		}

		FactoryProductionStat factoryProductionStat = production.factoryStatPool[factoryIndex];

		// Arrays are reference types, so increments made here, such as the one in ConstructSp,
		// land directly in that factory's statistics.
		this.productRegister = factoryProductionStat.productRegister;
		this.consumeRegister = factoryProductionStat.consumeRegister;

		this.sunColor = Color.white;

		// Per-piece output starts from the free-mode config values. When a star is given, each
		// value is scaled by its dysonLumino and truncated to long; for example, 1000 per tick at
		// lumino 1.5 becomes 1500.
		this.energyGenPerSail = Configs.freeMode.solarSailEnergyPerTick;
		this.energyGenPerNode = Configs.freeMode.dysonNodeEnergyPerTick;
		this.energyGenPerFrame = Configs.freeMode.dysonFrameEnergyPerTick;
		this.energyGenPerShell = Configs.freeMode.dysonShellEnergyPerTick;
		if (this.starData != null)
		{
            this.gravity = (float)(86646732.73933044 * starData.mass) * 4f;

            double lumino = this.starData.dysonLumino;
			this.energyGenPerSail = (long)((double)this.energyGenPerSail * lumino);
			this.energyGenPerNode = (long)((double)this.energyGenPerNode * lumino);
			this.energyGenPerFrame = (long)((double)this.energyGenPerFrame * lumino);
			this.energyGenPerShell = (long)((double)this.energyGenPerShell * lumino);

			this.sunColor = Configs.builtin.dysonSphereSunColors.Evaluate(this.starData.color);
			this.emissionColor = Configs.builtin.dysonSphereEmissionColors.Evaluate(this.starData.color);

            // The default radius is dysonRadius times 40000, and the maximum is twice that. The
            // minimum is 1.5 times the physics radius, but not below 4000. avoidOrbitRadius scales
            // the first planet's orbit by the same factor and marks a band no orbit may enter.
            defOrbitRadius = (float)(starData.dysonRadius * 40000.0);
            minOrbitRadius = starData.physicsRadius * 1.5f;
			if (minOrbitRadius < 4000f)
			{
				minOrbitRadius = 4000f;
			}
			maxOrbitRadius = defOrbitRadius * 2f;

            avoidOrbitRadius = (float)(starData.planets[0].orbitRadius * 40000.0);

			// This reduction comes after the 4000 floor, so a giant star's minimum can fall below
			// it; for example, 4000 × 0.6 = 2400.
			if (starData.type == EStarType.GiantStar)
			{
				minOrbitRadius *= 0.6f;
			}
			// Radii are snapped to multiples of 100. The minimum uses Ceil so it never drops under
			// its computed bound (4650 becomes 4700), while the default and maximum round to the
			// nearest.
			defOrbitRadius = Mathf.Round(defOrbitRadius / 100f) * 100f;
			minOrbitRadius = Mathf.Ceil(minOrbitRadius / 100f) * 100f;
			maxOrbitRadius = Mathf.Round(maxOrbitRadius / 100f) * 100f;

			// The star seed drives PickAutoNode's random draws; Import overwrites it with the
			// saved seed.
			this.randSeed = this.starData.seed;
		}
		this.swarm = new DysonSwarm(this);
		this.swarm.Init();

		this.layerCount = 0;
		// layersSorted holds up to kMaxLayerCount layers ordered by radius. layersIdBased has 11
		// slots, so ids 1 to 10 index it directly and slot 0 stays empty.
		this.layersSorted = new DysonSphereLayer[kMaxLayerCount];
		this.layersIdBased = new DysonSphereLayer[11];

		this.rocketCapacity = 0;
		// Rocket and render-record pools reserve index 0, so their cursors start at 1. The pools
		// themselves are allocated later by ResetNew or Import.
		this.rocketCursor = 1;
		this.rocketRecycleCursor = 0;

		this.autoNodes = new DysonNode[kAutoNodeMax];
		this.autoNodeCount = 0;

		this.nrdCapacity = 0;
		this.nrdCursor = 1;
		this.nrdRecycleCursor = 0;

		this.modelRenderer = new DysonSphereSegmentRenderer(this);
		this.modelRenderer.Init();
		this.rocketRenderer = new DysonRocketRenderer(this);
	}

	// called when creating a new dyson sphere for a star without any
	public void ResetNew()
	{
		// Gives a fresh sphere 256 rocket slots, 128 render-record slots and one layer. The radius
		// starts at the default, is moved clear of the avoid band, lowered by 500 and floored to a
		// multiple of kMinOrbitInterval, then refined by QueryLayerRadius. For example, a default
		// of 12000 becomes 11500 and then 11000 before that refinement.
		this.swarm.ResetNew();

		this.SetRocketCapacity(256);
		this.SetNrdCapacity(128);

		float orbitRadius = this.defOrbitRadius;
		this.QuerySwarmRadius(ref orbitRadius);
		orbitRadius -= 500f;
		orbitRadius = Mathf.Floor(orbitRadius / kMinOrbitInterval) * kMinOrbitInterval;

		float orbitAngularSpeed;
		this.QueryLayerRadius(ref orbitRadius, out orbitAngularSpeed);

		AddLayer(orbitRadius, Quaternion.identity, orbitAngularSpeed);
	}

	// called when a dyson sphere is being destroyed
	public void Free()
	{
		this.swarm.Free();
		for (int i = 0; i < kMaxLayerCount; i++)
		{
			// Each sorted layer clears its own id slot before being freed; the Array.Clear below
			// then wipes any id slot that had no sorted entry.
			if (this.layersSorted[i] != null)
			{
				this.layersIdBased[this.layersSorted[i].id] = null;
				this.layersSorted[i].Free();
				this.layersSorted[i] = null;
			}
		}
		Array.Clear(this.layersIdBased, 0, this.layersIdBased.Length);
		this.modelRenderer.Free();
		this.rocketRenderer.Destroy();

		this.layerCount = 0;

		this.rocketPool = null;
		this.rocketCursor = 1;
		this.rocketCapacity = 0;
		this.rocketRecycle = null;
		this.rocketRecycleCursor = 0;

		this.nrdPool = null;
		this.nrdCursor = 1;
		this.nrdCapacity = 0;
		this.nrdRecycle = null;
		this.nrdRecycleCursor = 0;

		// Unity compute buffers need an explicit Release to free their GPU memory, so the buffer
		// is released and the reference dropped.
		if (this.nrdBuffer != null)
		{
			this.nrdBuffer.Release();
			this.nrdBuffer = null;
		}
	}

	public DysonSphereLayer AddLayer(float orbitRadius, Quaternion orbitRotation, float orbitAngularSpeed)
	{
		// Returns null when all ten layers exist. Otherwise the new layer takes the lowest free id
		// from QueryLayerId and the first empty sorted slot. LayerSort then moves it into radius
		// order, recounts the layers and rebuilds the models.
		if (this.layerCount == kMaxLayerCount)
		{
			return null;
		}

		DysonSphereLayer layer = new DysonSphereLayer(this);
		layer.Init();
		layer.ResetNew();

		layer.id = this.QueryLayerId();
		layer.orbitRadius = orbitRadius;
		layer.orbitRotation = orbitRotation;
		layer.orbitAngularSpeed = orbitAngularSpeed;
		Assert.Positive(layer.id);

		if (layer.id > 0)
		{
			this.layersIdBased[layer.id] = layer;
		}
		for (int i = 0; i < kMaxLayerCount; i++)
		{
			if (this.layersSorted[i] == null)
			{
				this.layersSorted[i] = layer;
				this.LayerSort();
				return layer;
			}
		}
		return null;
	}

	public void RemoveLayer(DysonSphereLayer layer)
	{
		// Clears the id slot and frees the layer, then nulls its sorted entry. LayerSort closes
		// the gap and recounts layerCount before the models are rebuilt.
		if (layer == null)
		{
			return;
		}
		this.layersIdBased[layer.id] = null;
		layer.Free();

		for (int i = 0; i < kMaxLayerCount; i++)
		{
			if (this.layersSorted[i] == layer)
			{
				this.layersSorted[i] = null;
			}
		}
		this.LayerSort();
		this.modelRenderer.RebuildModels();
	}

	public void RemoveLayer(int id)
	{
		// Same as the overload that takes a layer, but looks the layer up by id; an empty slot
		// does nothing.
		DysonSphereLayer layer = this.layersIdBased[id];
		if (layer == null)
		{
			return;
		}
		this.layersIdBased[id] = null;
		layer.Free();

		for (int i = 0; i < kMaxLayerCount; i++)
		{
			if (this.layersSorted[i] == layer)
			{
				this.layersSorted[i] = null;
			}
		}
		this.LayerSort();
		this.modelRenderer.RebuildModels();
	}

	// ascending orbits, empty slots last
	public void LayerSort()
	{
		// Exchange sort. For each slot i, every later slot j is compared, and the two swap when i
		// is empty but j is not, or when both exist and i has the larger radius. The outer bound 9
		// is kMaxLayerCount - 1, since the last slot has nothing after it.
		for (int i = 0; i < 9; i++)
		{
			for (int j = i + 1; j < kMaxLayerCount; j++)
			{
				bool flag = false;
				if (this.layersSorted[i] == null && this.layersSorted[j] != null)
				{
					flag = true;
				}
				else if (this.layersSorted[i] != null && this.layersSorted[j] != null && this.layersSorted[i].orbitRadius > this.layersSorted[j].orbitRadius)
				{
					flag = true;
				}
				if (flag)
				{
					DysonSphereLayer dysonSphereLayer = this.layersSorted[j];
					this.layersSorted[j] = this.layersSorted[i];
					this.layersSorted[i] = dysonSphereLayer;
				}
			}
		}
		// layerCount is recounted from the non-empty sorted slots, so every add, remove and import
		// ends with a correct count.
		this.layerCount = 0;
		for (int k = 0; k < kMaxLayerCount; k++)
		{
			if (this.layersSorted[k] != null)
			{
				this.layerCount++;
			}
		}
        modelRenderer.RebuildModels();
    }

	public int QueryLayerId()
	{
		// Returns the lowest id whose slot is empty or holds a layer with id 0, or 0 when ids 1 to
		// 10 are all taken.
		for (int i = 1; i < this.layersIdBased.Length; i++)
		{
			if (this.layersIdBased[i] == null || this.layersIdBased[i].id == 0)
			{
				return i;
			}
		}
		return 0;
	}

	public int CheckSwarmRadius(float swarmRadius)
	{
		// Same as CheckLayerRadius without the spacing test against layers: -3 for out of range,
		// -2 for inside the avoid band, 0 for acceptable. The 2199.95 tolerance lets a gap of
		// exactly 2200 pass.
		if (swarmRadius < this.minOrbitRadius)
		{
			return -3;
		}
		if (swarmRadius > this.maxOrbitRadius)
		{
			return -3;
		}
		if (Mathf.Abs(this.avoidOrbitRadius - swarmRadius) < 2199.95f)
		{
			return -2;
		}

		return 0;
	}

	// returns error code, -3 too high / too low, -2 & -1 too close
	public int CheckLayerRadius(float orbitRadius)
	{
		if (orbitRadius < this.minOrbitRadius)
		{
			return -3;
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			return -3;
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			return -2;
		}
		// Returns -1 when the radius is closer than kMinOrbitInterval to an existing layer. The
		// 999.95 tolerance lets a spacing of exactly 1000 pass, so layers at 10000 and 11000 can
		// coexist.
		for (int i = 0; i < kMaxLayerCount; i++)
		{
			if (this.layersSorted[i] != null && Mathf.Abs(this.layersSorted[i].orbitRadius - orbitRadius) < 999.95f)
			{
				return -1;
			}
		}
		return 0;
	}

	public void QuerySwarmRadius(ref float orbitRadius)
	{
		// wont change when the value is correct
		if (orbitRadius < minOrbitRadius)
		{
			orbitRadius = minOrbitRadius;
		}
		if (orbitRadius > maxOrbitRadius)
		{
			orbitRadius = maxOrbitRadius;
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			// too close
			if (orbitRadius < this.avoidOrbitRadius)
			{
				orbitRadius = Mathf.Floor(this.avoidOrbitRadius - 2200f);
			}
			else
			{
				orbitRadius = Mathf.Ceil(this.avoidOrbitRadius + 2200f);
			}
		}
	}

	// returns whether it's a suitable radius, then it try to find the closest additional radius
	public bool QueryLayerRadius(ref float orbitRadius, out float orbitAngularSpeed)
	{
		// Finds the free radius nearest the request. The first search steps upward past any layer
		// within 1000 and past the avoid band, caps at the maximum, then steps down past anything
		// still too close. The second search starts again from the original value, steps down
		// first, floors at the minimum, then steps up. Angular speed is sqrt(gravity / r) / r,
		// converted from radians to degrees by 57.29578.
		orbitAngularSpeed = 0f;
		if (orbitRadius < this.minOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			orbitRadius = this.maxOrbitRadius;
		}
		float originalRadius = orbitRadius;  // original orbit
		for (int i = 0; i < kMaxLayerCount; i++)
		{
			if (this.layersSorted[i] != null && Mathf.Abs(this.layersSorted[i].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[i].orbitRadius + kMinOrbitInterval);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Ceil(this.avoidOrbitRadius + 2200f);
		}
		// Each sweep repeats after the band check because leaving the band can land the radius on
		// another layer.
		for (int j = 0; j < kMaxLayerCount; j++)
		{
			if (this.layersSorted[j] != null && Mathf.Abs(this.layersSorted[j].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[j].orbitRadius + kMinOrbitInterval);
			}
		}
		if (orbitRadius > this.maxOrbitRadius)
		{
			orbitRadius = this.maxOrbitRadius;
		}
		for (int k = 9; k >= 0; k--)
		{
			if (this.layersSorted[k] != null && Mathf.Abs(this.layersSorted[k].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[k].orbitRadius - kMinOrbitInterval);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Floor(this.avoidOrbitRadius - 2200f);
		}
		for (int l = 9; l >= 0; l--)
		{
			if (this.layersSorted[l] != null && Mathf.Abs(this.layersSorted[l].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[l].orbitRadius - kMinOrbitInterval);
			}
		}
		// If the first search ends below the minimum, the method returns the minimum radius and
		// false.
		if (orbitRadius < this.minOrbitRadius)
		{
			orbitRadius =  this.minOrbitRadius;
			orbitAngularSpeed = Mathf.Sqrt(this.gravity / orbitRadius) / orbitRadius * 57.29578f;
			return false;
		}
		float firstCandidate = orbitRadius;
		orbitRadius = originalRadius;
		for (int m = 9; m >= 0; m--)
		{
			if (this.layersSorted[m] != null && Mathf.Abs(this.layersSorted[m].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[m].orbitRadius - kMinOrbitInterval);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Floor(this.avoidOrbitRadius - 2200f);
		}
		for (int n = 9; n >= 0; n--)
		{
			if (this.layersSorted[n] != null && Mathf.Abs(this.layersSorted[n].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Floor(this.layersSorted[n].orbitRadius - kMinOrbitInterval);
			}
		}
		if (orbitRadius < this.minOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
		}
		for (int o = 0; o < kMaxLayerCount; o++)
		{
			if (this.layersSorted[o] != null && Mathf.Abs(this.layersSorted[o].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[o].orbitRadius + kMinOrbitInterval);
			}
		}
		if (Mathf.Abs(this.avoidOrbitRadius - orbitRadius) < 2199.95f)
		{
			orbitRadius = Mathf.Ceil(this.avoidOrbitRadius + 2200f);
		}
		for (int p = 0; p < kMaxLayerCount; p++)
		{
			if (this.layersSorted[p] != null && Mathf.Abs(this.layersSorted[p].orbitRadius - orbitRadius) < 999.95f)
			{
				orbitRadius = Mathf.Ceil(this.layersSorted[p].orbitRadius + kMinOrbitInterval);
			}
		}
		// The second search ending above the maximum is asserted unreachable; if it happens, the
		// method still returns the minimum radius and false.
		if (orbitRadius > this.maxOrbitRadius)
		{
			orbitRadius = this.minOrbitRadius;
			orbitAngularSpeed = Mathf.Sqrt(this.gravity / orbitRadius) / orbitRadius * 57.29578f;
			Assert.CannotBeReached();
			return false;
		}
		float secondCandidate = orbitRadius;
		orbitRadius = originalRadius;
		// The nearer candidate wins, and on a tie the second one does. Example with one layer at
		// 10000 and a request of 10300: the first search gives 11000 and the second 9000. 11000 is
		// 700 away against 1300, so it is chosen.
		if (Mathf.Abs(firstCandidate - orbitRadius) < Mathf.Abs(secondCandidate - orbitRadius))
		{
			orbitRadius = firstCandidate;
		}
		else
		{
			orbitRadius = secondCandidate;
		}
		orbitAngularSpeed = Mathf.Sqrt(this.gravity / orbitRadius) / orbitRadius * 57.29578f;
		return true;
	}

	public void OrderConstructSp(DysonNode node)
	{
		// Places one construction order on the node. Once the node needs no more orders, it leaves
		// the auto list and two fresh picks refill it.
		node.OrderConstructSp();
		if (node.spReqOrder <= 0)
		{
			this.RemoveAutoNode(node);
			this.PickAutoNode();
			this.PickAutoNode();
		}
	}

	public void ConstructSp(DysonNode node)
	{
		// ConstructSp returns the node or frame whose points changed, or null when nothing was
		// built. On success, the matching renderer progress is updated and product register entry
		// 11902 is incremented once.
		object obj = node.ConstructSp();
		if (obj != null)
		{
			if (obj is DysonNode)
			{
				this.UpdateProgress(obj as DysonNode);
			}
			if (obj is DysonFrame)
			{
				this.UpdateProgress(obj as DysonFrame);
			}
			this.productRegister[11902]++;
		}
	}

	public void UpdateProgress(DysonNode node)
	{
		// modelIdx is one-based into the batch for the node's protoId; 0 means the node has no
		// model. Both progress ends get the built fraction sp / spMax, then SyncBufferData is
		// called on the batch.
		if (node.modelIdx > 0)
		{
			DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[node.protoId].segs;
			float progress = (float)node.sp / (float)node.spMax;
			segs[node.modelIdx - 1].progress0 = progress; // from 0 to 1
			segs[node.modelIdx - 1].progress1 = progress; // from 0 to 1
			this.modelRenderer.batches[node.protoId].SyncBufferData();
		}
	}

	public void UpdateProgress(DysonFrame frame)
	{
		// Each segment holds ten points per side. spA fills segments from the first and spB from
		// the last. Example with three segments, spA 15 and spB 25: progress0 is 1, 0.5, 0 and
		// progress1 is 0.5, 1, 1.
		if (frame.modelIdx > 0 && frame.modelCount > 0)
		{
			DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[frame.protoId].segs;
			int segCount = frame.modelCount;
			float progressA = frame.spA / 10f;
			float progressB = frame.spB / 10f;
			for (int i = 0; i < segCount; i++)
			{
				segs[frame.modelIdx - 1 + i].progress0 = Mathf.Clamp01(progressA - (float)i);
				segs[frame.modelIdx - 1 + i].progress1 = Mathf.Clamp01(progressB - (float)(segCount - i - 1));
			}
			this.modelRenderer.batches[frame.protoId].SyncBufferData();
		}
	}

	public void UpdateStates(DysonNode node, uint state, bool add, bool remove)
	{
		// add ORs the bits in, remove clears them, and neither replaces the whole state; if both
		// flags are set, add wins. Nodes without a model are skipped.
		if (node.modelIdx > 0)
		{
			DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[node.protoId].segs;
			if (add)
			{
				segs[node.modelIdx - 1].state |= state;
			}
			else if (remove)
			{
				segs[node.modelIdx - 1].state &= ~state;
			}
			else
			{
				segs[node.modelIdx - 1].state = state;
			}
			this.modelRenderer.batches[node.protoId].SyncBufferData();
		}
	}

	public void UpdateStates(DysonFrame frame, uint state, bool add, bool remove)
	{
		// Applies the same add/remove/replace rule to every segment of the frame, then syncs the
		// batch once.
		if (frame.modelIdx > 0 && frame.modelCount > 0)
		{
			DysonSphereSegmentRenderer.Segment[] segs = this.modelRenderer.batches[frame.protoId].segs;
			int modelCount = frame.modelCount;
			for (int i = 0; i < modelCount; i++)
			{
				if (add)
				{
					segs[frame.modelIdx - 1 + i].state |= state;
				}
				else if (remove)
				{
					segs[frame.modelIdx - 1 + i].state &= ~state;
				}
				else
				{
					segs[frame.modelIdx - 1 + i].state = state;
				}
			}
			this.modelRenderer.batches[frame.protoId].SyncBufferData();
		}
	}

	public void UpdateStates(DysonShell shell, uint state, bool add, bool remove)
	{
		// Shells have no model segments here, so the bits go on the shell's own state.
		if (add)
		{
			shell.state |= state;
			return;
		}
		if (remove)
		{
			shell.state &= ~state;
			return;
		}
		shell.state = state;
	}

	public void PickAutoNode()
	{
		// Picks uniformly among every live node with outstanding orders (spReqOrder > 0). A first
		// pass counts them, RandomTable.Integer draws an index below the count, and a second pass
		// in the same order stops at that index. Does nothing when the list is full or there is no
		// candidate.
		if (this.autoNodeCount >= kAutoNodeMax)
		{
			return;
		}
		int candidateCount = 0;
		for (int i = 1; i < this.layersIdBased.Length; i++)
		{
			DysonSphereLayer dysonSphereLayer = this.layersIdBased[i];
			if (dysonSphereLayer != null && dysonSphereLayer.id == i)
			{
				for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
				{
					DysonNode dysonNode = dysonSphereLayer.nodePool[j];
					if (dysonNode != null && dysonNode.id == j && dysonNode.spReqOrder > 0)
					{
						candidateCount++;
					}
				}
			}
		}
		if (candidateCount == 0)
		{
			return;
		}
		int pick = RandomTable.Integer(ref this.randSeed, candidateCount);
		for (int k = 1; k < this.layersIdBased.Length; k++)
		{
			DysonSphereLayer dysonSphereLayer2 = this.layersIdBased[k];
			if (dysonSphereLayer2 != null && dysonSphereLayer2.id == k)
			{
				for (int l = 1; l < dysonSphereLayer2.nodeCursor; l++)
				{
					DysonNode dysonNode2 = dysonSphereLayer2.nodePool[l];
					if (dysonNode2 != null && dysonNode2.id == l && dysonNode2.spReqOrder > 0)
					{
						if (pick == 0)
						{
							this.autoNodes[this.autoNodeCount++] = dysonNode2;
							return;
						}
						pick--;
					}
				}
			}
		}
	}

	public void RemoveAutoNode(DysonNode node)
	{
		// Nulls every entry equal to the node, then compacts the list.
		for (int i = 0; i < kAutoNodeMax; i++)
		{
			if (this.autoNodes[i] == node)
			{
				this.autoNodes[i] = null;
			}
		}
		this.ArrangeAutoNodes();
	}

	public void ArrangeAutoNodes()
	{
		// Compacts in place: live entries slide to the front in order, autoNodeCount becomes their
		// number, and the tail is nulled. Afterwards the entries below the count are exactly the
		// non-null ones.
		this.autoNodeCount = 0;
		for (int i = 0; i < kAutoNodeMax; i++)
		{
			if (this.autoNodes[i] != null)
			{
				this.autoNodes[this.autoNodeCount++] = this.autoNodes[i];
			}
		}
		for (int i = this.autoNodeCount; i < kAutoNodeMax; i++)
		{
			this.autoNodes[i] = null;
		}
	}

	public void CheckAutoNodes()
	{
		// Drops nodes whose orders are fulfilled, then compacts the same way ArrangeAutoNodes
		// does.
		for (int i = 0; i < kAutoNodeMax; i++)
		{
			if (this.autoNodes[i] != null && this.autoNodes[i].spReqOrder <= 0)
			{
				this.autoNodes[i] = null;
			}
		}
		this.autoNodeCount = 0;
		for (int i = 0; i < kAutoNodeMax; i++)
		{
			if (this.autoNodes[i] != null)
			{
				this.autoNodes[this.autoNodeCount++] = this.autoNodes[i];
			}
		}
		for (int i = this.autoNodeCount; i < kAutoNodeMax; i++)
		{
			this.autoNodes[i] = null;
		}
	}

	public DysonNode FindNode(int _layerId, int _nodeId)
	{
		// Resolves a layer/node id pair. It returns null for an out-of-range layer id, an empty or
		// stale layer slot, a node id at or past the cursor, or a node whose stored id differs.
		if (_layerId <= 0 || _layerId >= this.layersIdBased.Length)
		{
			return null;
		}
		DysonSphereLayer dysonSphereLayer = this.layersIdBased[_layerId];
		if (dysonSphereLayer == null)
		{
			return null;
		}
		if (dysonSphereLayer.id != _layerId)
		{
			return null;
		}
		if (_nodeId <= 0 || _nodeId >= dysonSphereLayer.nodeCursor)
		{
			return null;
		}
		DysonNode dysonNode = dysonSphereLayer.nodePool[_nodeId];
		if (dysonNode == null || dysonNode.id != _nodeId)
		{
			return null;
		}
		return dysonNode;
	}

	public DysonShell FindShell(int _layerId, int _shellId)
	{
		if (_layerId <= 0 || _layerId >= this.layersIdBased.Length)
		{
			return null;
		}
		DysonSphereLayer dysonSphereLayer = this.layersIdBased[_layerId];
		if (dysonSphereLayer == null)
		{
			return null;
		}
		if (dysonSphereLayer.id != _layerId)
		{
			return null;
		}
		if (_shellId <= 0 || _shellId >= dysonSphereLayer.shellCursor)
		{
			return null;
		}
		DysonShell dysonShell = dysonSphereLayer.shellPool[_shellId];
		if (dysonShell == null || dysonShell.id != _shellId)
		{
			return null;
		}
		return dysonShell;
	}

	public VectorLF3 NodePositionRelativeToStar(DysonNode node)
	{
		// Rotates the node's layer-local position by its layer's current rotation. GetLayer's
		// result is used without a check, so the node's layer must exist.
		return Maths.QRotateLF(this.GetLayer(node.layerId).currentRotation, (VectorLF3)node.pos);
	}

	private void SetRocketCapacity(int newCapacity)
	{
		// Allocates a new pool and recycle array and copies the smaller of the old and new
		// capacity from the old pool. The recycle array is not copied. AddDysonRocket grows the
		// pool only when the recycle stack is empty, so nothing is lost there.
		DysonRocket[] array = this.rocketPool;
		this.rocketPool = new DysonRocket[newCapacity];
		this.rocketRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.rocketPool, (newCapacity > this.rocketCapacity) ? this.rocketCapacity : newCapacity);
		}
		this.rocketCapacity = newCapacity;
	}

	public int AddDysonRocket(DysonRocket rocket, DysonNode node)
	{
		// GiveRefNode binds the rocket; if it ends up without a node, 0 is returned and nothing is
		// stored. A slot comes from the recycle stack first, else from the cursor. When the cursor
		// reaches capacity the pool doubles, so index 256 at capacity 256 grows it to 512 before
		// the write.
		rocket.GiveRefNode(this, node);
		if (rocket.node != null)
		{
			int index = 0;
			if (this.rocketRecycleCursor > 0)
			{
				index = this.rocketRecycle[--this.rocketRecycleCursor];
			}
			else
			{
				index = this.rocketCursor++;
				if (index == this.rocketCapacity)
				{
					this.SetRocketCapacity(this.rocketCapacity * 2);
				}
			}
			this.rocketPool[index] = rocket;
			this.rocketPool[index].id = index;
			// t = -1 starts the launch phase in RocketGameTick; the node then gets one
			// construction order.
			this.rocketPool[index].t = -1f;
			OrderConstructSp(node);
			return index;
		}
		return 0;
	}

	public void RemoveDysonRocket(int id)
	{
		// Slots whose id is already 0 are skipped. Otherwise the slot index is pushed on the
		// recycle stack for AddDysonRocket to reuse.
		if (this.rocketPool[id].id != 0)
		{
			this.rocketPool[id].SetEmpty();
			this.rocketRecycle[this.rocketRecycleCursor++] = id;
		}
	}

	public void RemoveNodeRocket(DysonNode node)
	{
		// Releases every live rocket bound to the given node.
		for (int i = 1; i < this.rocketCursor; i++)
		{
			if (this.rocketPool[i].id == i && this.rocketPool[i].node == node)
			{
				RemoveDysonRocket(i);
			}
		}
	}

	private void SetNrdCapacity(int newCapacity)
	{
		// Grows the pool the same way SetRocketCapacity does, then recreates the GPU buffer at the
		// new capacity with a 40-byte stride and fills it from the pool.
		DysonNodeRData[] array = this.nrdPool;
		this.nrdPool = new DysonNodeRData[newCapacity];
		this.nrdRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.nrdPool, (newCapacity > this.nrdCapacity) ? this.nrdCapacity : newCapacity);
		}
		this.nrdCapacity = newCapacity;
		if (this.nrdBuffer != null)
		{
			this.nrdBuffer.Release();
		}
		this.nrdBuffer = new ComputeBuffer(this.nrdCapacity, 40, ComputeBufferType.Default);
		this.nrdBuffer.SetData(this.nrdPool);
	}

	public int AddDysonNodeRData(DysonNode node, bool refreshBuffer = true)
	{
		// Takes a slot the same way rockets do. The record stores the node's id, layer and
		// position plus its layer's angular speed and current rotation (0 and identity when the
		// layer is missing), and node.rid keeps the slot. Pass refreshBuffer as false when adding
		// many records, then upload once, as Import does.
		int index = 0;
		if (this.nrdRecycleCursor > 0)
		{
			index = this.nrdRecycle[--this.nrdRecycleCursor];
		}
		else
		{
			index = this.nrdCursor++;
			if (index == this.nrdCapacity)
			{
				this.SetNrdCapacity(this.nrdCapacity * 2);
			}
		}

		DysonSphereLayer dysonSphereLayer = this.GetLayer(node.layerId);
		this.nrdPool[index] = new DysonNodeRData
		{
			id = node.id,
			layerId = node.layerId,
			pos = node.pos,
			angularVel = ((dysonSphereLayer != null) ? dysonSphereLayer.orbitAngularSpeed : 0f),
			layerRot = ((dysonSphereLayer != null) ? dysonSphereLayer.currentRotation : Quaternion.identity)
		};
		node.rid = index;
		if (refreshBuffer)
		{
			this.nrdBuffer.SetData(this.nrdPool);
		}
		return index;
	}

	public void RemoveDysonNodeRData(DysonNode node)
	{
		// Empties the node's record, pushes its slot for reuse, resets node.rid to 0 and
		// re-uploads the whole pool.
		this.nrdPool[node.rid].SetEmpty();
		this.nrdRecycle[this.nrdRecycleCursor++] = node.rid;
		node.rid = 0;
		this.nrdBuffer.SetData(this.nrdPool);
	}

	public void BeforeGameTick(long times)
	{
		// Recomputes this tick's generation from scratch. The swarm yields sailCount ×
		// energyGenPerSail, so 1000 sails at 1500 give 1,500,000. The request counter is only
		// zeroed here; energyRespCoef reads it.
		this.energyReqCurrentTick = 0L;
		this.energyGenCurrentTick = 0L;
		this.swarm.energyGenCurrentTick = (long)this.swarm.sailCount * this.energyGenPerSail;
		this.energyGenCurrentTick += this.swarm.energyGenCurrentTick;
		// grossRadius ends as the largest of the swarm's and every layer's gross radius.
		this.grossRadius = this.swarm.grossRadius;
		for (int i = 0; i < kMaxLayerCount; i++)
		{
			DysonSphereLayer dysonSphereLayer = this.layersSorted[i];
			if (dysonSphereLayer != null)
			{
				if (dysonSphereLayer.grossRadius > this.grossRadius)
				{
					this.grossRadius = dysonSphereLayer.grossRadius;
				}
				dysonSphereLayer.energyGenCurrentTick = 0L;
				DysonNode[] nodePool = dysonSphereLayer.nodePool;
				DysonShell[] shellPool = dysonSphereLayer.shellPool;
				for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
				{
					if (nodePool[j] != null && nodePool[j].id == j)
					{
						// Node output is computed by each node from the per-node and per-frame
						// rates; each shell adds cellPoint × energyGenPerShell. Each layer's own
						// total feeds energyGenCurrentTick_Layers and is added to the sphere
						// total.
						dysonSphereLayer.energyGenCurrentTick += nodePool[j].EnergyGenCurrentTick(this.energyGenPerNode, this.energyGenPerFrame, 0L);
					}
				}
				for (int k = 1; k < dysonSphereLayer.shellCursor; k++)
				{
					if (shellPool[k] != null && shellPool[k].id == k)
					{
						dysonSphereLayer.energyGenCurrentTick += (long)shellPool[k].cellPoint * this.energyGenPerShell;
					}
				}
				this.energyGenCurrentTick += dysonSphereLayer.energyGenCurrentTick;
			}
		}
	}

	public void GameTick(long gameTick)
	{
		for (int i = 0; i < kMaxLayerCount; i++)
		{
			if (this.layersSorted[i] != null)
			{
				this.layersSorted[i].GameTick(gameTick);
			}
		}
		// After the layers tick, each render record copies its layer's current rotation, and the
		// pool is uploaded once. Records with layerId 0 are left unchanged.
		for (int i = 1; i < this.nrdCursor; i++)
		{
			int layerId = this.nrdPool[i].layerId;
			DysonSphereLayer dysonSphereLayer = this.layersIdBased[layerId];
			if (layerId != 0)
			{
				this.nrdPool[i].layerRot = ((dysonSphereLayer != null) ? dysonSphereLayer.currentRotation : Quaternion.identity);
			}
		}
		this.nrdBuffer.SetData(this.nrdPool);
		this.RocketGameTick();
		this.swarm.GameTick(gameTick);
	}

	// 60 ticks for a second
	public void RocketGameTick()
	{
		// Moves each live rocket by one 1/60 s step. A rocket with t ≤ 0 is launching or cruising
		// toward its node's entry point; once t turns positive it homes in on the node slot and
		// builds on arrival. Speed changes by at most +6 or -15 per tick toward a target and snaps
		// to it when within that band.
		AstroPose[] astroPoses = this.starData.galaxy.astroPoses;

		double dt = 0.016666666666666666;
		float accel = 6f;
		float decel = 15f;
		for (int i = 1; i < this.rocketCursor; i++)
		{
			if (this.rocketPool[i].id == i)
			{
				DysonRocket dysonRocket = this.rocketPool[i];

				if (dysonRocket.node == null)
				{
					// A rocket whose node is gone is released without building anything.
					RemoveDysonRocket(i);
				}
				else
				{
					DysonSphereLayer dysonSphereLayer = this.layersIdBased[dysonRocket.node.layerId];
					AstroPose astroPose = astroPoses[dysonRocket.planetId];
					VectorLF3 toPlanet = astroPose.uPos - dysonRocket.uPos;
					double magnitude = toPlanet.x * toPlanet.x + toPlanet.y * toPlanet.y + toPlanet.z * toPlanet.z;
					double altitude = Math.Sqrt(magnitude) - astroPose.uRadius;


					// launching phase
                    if (dysonRocket.t <= 0f) //t <= 0 means first phase
					{
						// Below 200 above the surface the rocket lifts off. With h = altitude/200,
						// speed eases 10% per tick toward 600h² + 15, and t = (h - 1) × 1.2,
						// clamped to -1. For example, altitude 100 gives h 0.5, a target of 165
						// and t -0.6.
						if (altitude < 200.0)
						{
							float heightRatio = (float) altitude / 200.0f;
							if (heightRatio < 0f)
							{
								heightRatio = 0f;
							}
							float launchSpeed = 600f * heightRatio * heightRatio + 15f;
							dysonRocket.uSpeed = dysonRocket.uSpeed * 0.9f + launchSpeed * 0.1f;
							dysonRocket.t = (heightRatio - 1f) * 1.2f;
							
							if (dysonRocket.t < -1f)
							{
								dysonRocket.t = -1f;
							}
						}
						else //planet <-> rocket distance > 200
						{
							VectorLF3 endUPos = dysonSphereLayer.NodeEnterUPos(dysonRocket.node);
							VectorLF3 endUVec = endUPos - dysonRocket.uPos;
							VectorLF3 toEnter = endUPos - dysonRocket.uPos;
							double enterSqrDist = toEnter.x * toEnter.x + toEnter.y * toEnter.y + toEnter.z * toEnter.z;
							double enterDistance = Math.Sqrt(enterSqrDist);
							if (enterDistance < 50.0) // rocket <-> node distance < 50
							{
								// start order phase
								dysonRocket.t = 0.0001f;
							}
							else
							{
								// t 0 keeps cruising next tick; only the 0.0001 set within 50 of
								// the entry point switches to the order phase.
								dysonRocket.t = 0f;
							}

                            // Because uSpeed nearly cancels out, the target works out to about
                            // 0.382 × enterDistance + 150, capped at 2400. For example, 1000 away
                            // at speed 300 gives about 532, so speed rises by 6 this tick.
                            double UVecMagnitude = enterDistance / (dysonRocket.uSpeed + 0.1) * 0.382;
                            double distanceFactor = enterDistance / 2400.0;

                            float targetSpeed_1 = (float)(dysonRocket.uSpeed * UVecMagnitude) + 150;

                            if (targetSpeed_1 > 2400f)
                            {
                                targetSpeed_1 = 2400f;
                            }

                            if (dysonRocket.uSpeed < targetSpeed_1 - accel)
                            {
                                dysonRocket.uSpeed += accel;
                            }
                            else if (dysonRocket.uSpeed > targetSpeed_1 + decel)
                            {
                                dysonRocket.uSpeed -= decel;
                            }
                            else
                            {
                                dysonRocket.uSpeed = targetSpeed_1;
                            }

                            // Scans the ten astro-pose slots starting at the rocket's planet id
                            // rounded down to a multiple of 100, skipping any with uRadius below
                            // 1. A body counts if the rocket heads toward it (closing > 0) or lies
                            // within √7 of its radii. The nearest one wins, and approachDist keeps
                            // the non-negative closing distance along uVel.
                            int nearestIndex = -1;
							double approachDist = 0.0;
							double nearestSqrDist = 1E+40; // initialize to a very large number

                            int systemBase = dysonRocket.planetId / 100 * 100; //planetid/100*100
                            for (int j = systemBase; j < systemBase + kMaxLayerCount; j++)
							{
								float uRadius = astroPoses[j].uRadius;

								if (!(uRadius < 1.0f))
								{
									VectorLF3 toBody = dysonRocket.uPos - astroPoses[j].uPos;
									double bodySqrDist = toBody.x * toBody.x + toBody.y * toBody.y + toBody.z * toBody.z;
									double closing = -(dysonRocket.uVel.x * toBody.x + dysonRocket.uVel.y * toBody.y + dysonRocket.uVel.z * toBody.z);
									if (closing > 0.0 || bodySqrDist < (uRadius * uRadius) * 7f)
									{
										if (bodySqrDist < nearestSqrDist)
										{
											approachDist = ((closing < 0.0) ? 0.0 : closing);
											nearestIndex = j;
											nearestSqrDist = bodySqrDist;
										}
									}
								}
							}


                            VectorLF3 avoidVec = VectorLF3.zero;
							float avoidFactor = 0f;
							// Only a positive index is accepted, so slot 0 is never treated as an
							// obstacle.
							if (nearestIndex > 0)
							{
								float avoidRadius = astroPoses[nearestIndex].uRadius;
								// For the slot at the multiple of 100, the avoid radius becomes
								// the layer orbit minus 400, and it adds no extra turning.
								bool flag = nearestIndex%100 == 0;
								if (flag)
								{
									avoidRadius = dysonSphereLayer.orbitRadius - 400f;
								}
								// Avoidance applies when the predicted closest point lies within
								// 1.25 avoid radii. falloff = 1 - ((ratio - 1)/0.25)², so ratio
								// 1.125 gives 0.75. push = (speed - 6)/surfaceDist × 2.5 - 0.01 is
								// clamped to [0, 1.5], squared and scaled by falloff, then used as
								// an offset pointing from the body to the predicted point.
								double avoidRange = 1.25;
								VectorLF3 predicted = dysonRocket.uPos + (VectorLF3)dysonRocket.uVel * approachDist - astroPoses[nearestIndex].uPos;
								double rangeRatio = predicted.magnitude / avoidRadius;
								if (rangeRatio < avoidRange)
								{
									double dist = Math.Sqrt(nearestSqrDist);
									double surfaceDist = dist - avoidRadius * 0.82;
									if (surfaceDist < 1.0)
									{
										surfaceDist = 1.0;
									}
									double falloff = (rangeRatio - 1.0) / (avoidRange - 1.0);
									if (falloff < 0.0)
									{
										falloff = 0.0;
									}
									falloff = 1.0 - falloff * falloff;
									double push = 0.0;
									push = (dysonRocket.uSpeed - 6f) / surfaceDist * 2.5 - 0.01;
									if (push > 1.5)
									{
										push = 1.5;
									}
									else if (push < 0.0)
									{
										push = 0.0;
									}
									push = push * push * falloff;
									avoidFactor = (float)((!flag) ? (push * 0.5) : 0.0);
									avoidVec = predicted.normalized * push * 2.0;
								}
							}

							// Turning sharpens as the entry point nears. turnFactor =
							// 2400/enterDistance - 0.05 plus avoidance, and Mathf.Lerp clamps it.
							// Without avoidance, the rate reaches its full 0.08 from about 2286
							// inward, and at 4800 it is about 0.039.
							float turnFactor = 1f / (float)distanceFactor - 0.05f;
							turnFactor += avoidFactor;
							float ndNormalFactor = Mathf.Lerp(0.005f, 0.08f, turnFactor);
							dysonRocket.uVel = Vector3.Slerp(dysonRocket.uVel, (Vector3)(endUVec.normalized + avoidVec), ndNormalFactor).normalized;
							Quaternion targetRot;
							// Within 350 of the entry point, the facing blends from the node's
							// rotation at 50 to the travel direction at 350.
							if (enterDistance < 350.0)
							{
								float blend = ((float)enterDistance - 50f) / 300f;
								targetRot = Quaternion.Slerp(dysonSphereLayer.NodeURot(dysonRocket.node), Quaternion.LookRotation(dysonRocket.uVel), blend);
							}
							else
							{
								targetRot = Quaternion.LookRotation(dysonRocket.uVel);
							}
							dysonRocket.uRot = Quaternion.Slerp(dysonRocket.uRot, targetRot, 0.2f);
						}
					}
					else //order phase
					{
						// Order phase: the rocket homes on the node slot at 0.75 × distance + 15,
						// capped at 2400. Within 2 of the slot it builds and frees its slot, and
						// continue skips the write-back.
						VectorLF3 slotUPos = dysonSphereLayer.NodeSlotUPos(dysonRocket.node);
						VectorLF3 toSlot = slotUPos - dysonRocket.uPos;
						double slotSqrDist = toSlot.x * toSlot.x + toSlot.y * toSlot.y + toSlot.z * toSlot.z;
						double slotDistance = Math.Sqrt(slotSqrDist);
						if (slotDistance < 2.0) //slot - rocket < 2
						{
							//making the node构造成功
							this.ConstructSp(dysonRocket.node);
							this.RemoveDysonRocket(i);
							continue;
						}
						float targetSpeed = (float)(slotDistance * 0.75 + 15.0);
						if (targetSpeed > 2400f)
						{
							targetSpeed = 2400f;
						}
						if (dysonRocket.uSpeed < targetSpeed - accel)
						{
							dysonRocket.uSpeed += accel;
						}
						else if (dysonRocket.uSpeed > targetSpeed + decel)
						{
							dysonRocket.uSpeed -= decel;
						}
						else
						{
							dysonRocket.uSpeed = targetSpeed;
						}
						dysonRocket.uVel = Vector3.Slerp(dysonRocket.uVel, (Vector3)toSlot.normalized, 0.1f);
						dysonRocket.uRot = Quaternion.Slerp(dysonRocket.uRot, dysonSphereLayer.NodeURot(dysonRocket.node), 0.2f);
						// t maps slot distance onto (0, 1]: 185 gives 0.5 and 20 or less gives 1.
						// The 0.0001 floor keeps the rocket in this phase.
						dysonRocket.t = (350f - (float)slotDistance) / 330f;
						if (dysonRocket.t > 1f)
						{
							dysonRocket.t = 1f;
						}
						else if (dysonRocket.t < 0.0001f)
						{
							dysonRocket.t = 0.0001f;
						}
					}
					// Drift uses the altitude measured at the start of the step. Near a planet
					// (full within 200, none beyond 400), position and rotation are carried from
					// the planet's current pose to its next one, weighted by the smoothstep 3b² -
					// 2b³.
					VectorLF3 drift = (VectorLF3)Vector3.zero;
					bool followed = false;
					double planetBlend = 2f - (float)altitude / 200f;
					if (planetBlend > 1.0)
					{
						planetBlend = 1.0;
					}
					else if (planetBlend < 0.0)
					{
						planetBlend = 0.0;
					}
					if (planetBlend > 0.0)
					{
						VectorLF3 relPos = dysonRocket.uPos - astroPose.uPos;
						VectorLF3 localPos = Maths.QInvRotateLF(astroPose.uRot, relPos);
						VectorLF3 nextPos = Maths.QRotateLF(astroPose.uRotNext, localPos) + astroPose.uPosNext;
						
						Quaternion localRot = Quaternion.Inverse(astroPose.uRot) * dysonRocket.uRot;
						Quaternion nextRot = astroPose.uRotNext * localRot;
						planetBlend = (3.0 - planetBlend - planetBlend) * planetBlend * planetBlend;
						drift = (nextPos - dysonRocket.uPos) * planetBlend;
						dysonRocket.uRot = Quaternion.Slerp(dysonRocket.uRot, nextRot, (float)planetBlend);
						followed = true;
					}
					if (!followed)
					{
						// Away from the planet, a rocket within 560 of the layer's orbit (full
						// within 360) is carried from the layer's currentRotation to its
						// nextRotation in the same way.
						VectorLF3 starRel = dysonRocket.uPos - this.starData.uPosition;
						double orbitOffset = Math.Abs(Math.Sqrt(starRel.x * starRel.x + starRel.y * starRel.y + starRel.z * starRel.z) - dysonSphereLayer.orbitRadius);
						double orbitBlend = 2.8 - (float)orbitOffset / 200f;
						if (orbitBlend > 1.0)
						{
							orbitBlend = 1.0;
						}
						else if (orbitBlend < 0.0)
						{
							orbitBlend = 0.0;
						}
						if (orbitBlend > 0.0)
						{
							VectorLF3 layerLocal = Maths.QInvRotateLF(dysonSphereLayer.currentRotation, starRel);
							VectorLF3 layerNextPos = Maths.QRotateLF(dysonSphereLayer.nextRotation, layerLocal) + this.starData.uPosition;
							Quaternion layerLocalRot = Quaternion.Inverse(dysonSphereLayer.currentRotation) * dysonRocket.uRot;
							Quaternion layerNextRot = dysonSphereLayer.nextRotation * layerLocalRot;
							orbitBlend = (3.0 - orbitBlend - orbitBlend) * orbitBlend * orbitBlend;
							drift = (layerNextPos - dysonRocket.uPos) * orbitBlend;
							dysonRocket.uRot = Quaternion.Slerp(dysonRocket.uRot, layerNextRot, (float)orbitBlend);
						}
					}
					// Position advances by uSpeed × dt along uVel, plus the drift, and the
					// altitude is then measured again.
					double step = dysonRocket.uSpeed * dt;
					dysonRocket.uPos.x = dysonRocket.uPos.x + dysonRocket.uVel.x * step + drift.x;
					dysonRocket.uPos.y = dysonRocket.uPos.y + dysonRocket.uVel.y * step + drift.y;
					dysonRocket.uPos.z = dysonRocket.uPos.z + dysonRocket.uVel.z * step + drift.z;
					toPlanet = astroPose.uPos - dysonRocket.uPos;
					magnitude = toPlanet.x * toPlanet.x + toPlanet.y * toPlanet.y + toPlanet.z * toPlanet.z;
					altitude = Math.Sqrt(magnitude) - astroPose.uRadius;
					// Below 180 the rocket is pinned on the planet's launch line. It sits along
					// its launch direction in the planet's frame, at its current altitude, facing
					// outward along that line.
					if (altitude < 180.0)
					{
						dysonRocket.uPos = astroPose.uPos + Maths.QRotateLF(astroPose.uRot, (VectorLF3)dysonRocket.launch * (astroPose.uRadius + altitude));
						dysonRocket.uRot = astroPose.uRot * Quaternion.LookRotation(dysonRocket.launch);
					}
					// Stores the updated rocket back into its pool slot.
					this.rocketPool[i] = dysonRocket;
				}
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		// Save layout: version 2 and the seed, then the swarm and marker 1212, then the layer
		// count and id-table length. Each layer id follows as either the id and its layer or 0.
		// Next come the rocket header, rockets 1 to cursor - 1 and the recycle stack, then the
		// auto-node table as a flag plus layer and node ids. The render-record pool closes the
		// file in the same shape as the rockets.
		w.Write(2);
		w.Write(this.randSeed);
		this.swarm.Export(w);
		w.Write(1212);
		w.Write(this.layerCount);
		w.Write(this.layersIdBased.Length);
		for (int i = 1; i < this.layersIdBased.Length; i++)
		{
			if (this.layersIdBased[i] != null && this.layersIdBased[i].id == i)
			{
				w.Write(i);
				this.layersIdBased[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		w.Write(this.rocketCapacity);
		w.Write(this.rocketCursor);
		w.Write(this.rocketRecycleCursor);
		for (int j = 1; j < this.rocketCursor; j++)
		{
			this.rocketPool[j].Export(w);
		}
		for (int k = 0; k < this.rocketRecycleCursor; k++)
		{
			w.Write(this.rocketRecycle[k]);
		}
		w.Write(this.autoNodeCount);
		w.Write(this.autoNodes.Length);
		for (int l = 0; l < this.autoNodes.Length; l++)
		{
			if (this.autoNodes[l] != null)
			{
				w.Write(1);
				w.Write(this.autoNodes[l].layerId);
				w.Write(this.autoNodes[l].id);
			}
			else
			{
				w.Write(0);
			}
		}
		w.Write(this.nrdCapacity);
		w.Write(this.nrdCursor);
		w.Write(this.nrdRecycleCursor);
		for (int m = 1; m < this.nrdCursor; m++)
		{
			this.nrdPool[m].Export(w);
		}
		for (int n = 0; n < this.nrdRecycleCursor; n++)
		{
			w.Write(this.nrdRecycle[n]);
		}
	}

	public void Import(BinaryReader r)
	{
		int version = r.ReadInt32();
		// Version 0 carries no sphere data, so a fresh sphere is set up instead. Version 1 lacks
		// the render-record section, which is rebuilt from the nodes further down.
		if (version == 0)
		{
			this.ResetNew();
			return;
		}
		this.randSeed = r.ReadInt32();
		this.swarm.Import(r);
		int marker = r.ReadInt32();
		// The marker after the swarm detects a misaligned read and aborts with an exception.
		if (marker != 1212)
		{
			throw new Exception("dyson swarm reading failed!");
		}
		this.layerCount = r.ReadInt32();
		int count = r.ReadInt32();
		for (int i = 1; i < count; i++)
		{
			int savedId = r.ReadInt32();
			if (savedId != 0)
			{
				Assert.True(i == savedId);
				if (i != savedId)
				{
					throw new Exception("dyson layerId doesn't match! (1)");
				}
				DysonSphereLayer dysonSphereLayer = new DysonSphereLayer(this);
				dysonSphereLayer.Init();
				// Each layer goes into its id slot and, for now, into sorted slot id - 1.
				// LayerSort below orders them by radius and recounts layerCount, replacing the
				// saved count. Layers with ids beyond the table are still read, which keeps the
				// stream aligned.
				if (i < this.layersIdBased.Length)
				{
					this.layersIdBased[i] = dysonSphereLayer;
					this.layersSorted[i - 1] = dysonSphereLayer;
				}
				dysonSphereLayer.Import(r);
				Assert.True(i == dysonSphereLayer.id);
				if (i != dysonSphereLayer.id)
				{
					throw new Exception("dyson layerId doesn't match! (2)");
				}
			}
		}
		this.LayerSort();
		count = r.ReadInt32();
		this.SetRocketCapacity(count);
		this.rocketCursor = r.ReadInt32();
		this.rocketRecycleCursor = r.ReadInt32();
		for (int j = 1; j < this.rocketCursor; j++)
		{
			this.rocketPool[j].Import(r, this);
		}
		for (int k = 0; k < this.rocketRecycleCursor; k++)
		{
			this.rocketRecycle[k] = r.ReadInt32();
		}
		this.autoNodeCount = r.ReadInt32();
		count = r.ReadInt32();
		for (int l = 0; l < count; l++)
		{
			int hasNode = r.ReadInt32();
			if (hasNode > 0)
			{
				int layerId = r.ReadInt32();
				int nodeId = r.ReadInt32();
				// Auto nodes are resolved through FindNode, and unresolved pairs become null.
				// ArrangeAutoNodes then compacts the list and recounts autoNodeCount, replacing
				// the saved value.
				if (l < this.autoNodes.Length)
				{
					this.autoNodes[l] = this.FindNode(layerId, nodeId);
				}
			}
		}
		this.ArrangeAutoNodes();
		if (version >= 2)
		{
			count = r.ReadInt32();
			this.SetNrdCapacity(count);
			this.nrdCursor = r.ReadInt32();
			this.nrdRecycleCursor = r.ReadInt32();
			for (int m = 1; m < this.nrdCursor; m++)
			{
				this.nrdPool[m].Import(r);
			}
			for (int n = 0; n < this.nrdRecycleCursor; n++)
			{
				this.nrdRecycle[n] = r.ReadInt32();
			}
			this.nrdBuffer.SetData(this.nrdPool);
		}
		else
		{
			this.SetNrdCapacity(128);
			// For older saves, every live node on every layer gets a new record, and the buffer is
			// uploaded once at the end.
			for (int layerIndex = 0; layerIndex < this.layersIdBased.Length; layerIndex++)
			{
				DysonSphereLayer dysonSphereLayer2 = this.layersIdBased[layerIndex];
				if (dysonSphereLayer2 != null)
				{
					for (int nodeIndex = 1; nodeIndex < dysonSphereLayer2.nodeCursor; nodeIndex++)
					{
						if (dysonSphereLayer2.nodePool[nodeIndex] != null && dysonSphereLayer2.nodePool[nodeIndex].id == nodeIndex)
						{
							this.AddDysonNodeRData(dysonSphereLayer2.nodePool[nodeIndex], false);
						}
					}
				}
			}
			this.nrdBuffer.SetData(this.nrdPool);
		}
		// A sphere loaded with no auto nodes gets four random picks.
		if (this.autoNodeCount == 0)
		{
			this.PickAutoNode();
			this.PickAutoNode();
			this.PickAutoNode();
			this.PickAutoNode();
		}
	}

	public void DrawModel()
	{
		// Nothing is drawn when GameCamera.sceneIndex is 2. The swarm is drawn only when
		// renderPlace is 0 or below, while layers and rockets are always drawn.
		if (GameCamera.sceneIndex == 2)
		{
			return;
		}
		Shader.SetGlobalInt("_Global_DS_RenderPlace", (int) renderPlace);
        Shader.SetGlobalInt("_Global_DS_MaskS", renderMaskS);
        Shader.SetGlobalInt("_Global_DS_MaskL", renderMaskL);

        if (renderPlace <= 0)
		{
			this.swarm.DrawModel(renderPlace, renderMaskS);
		}
		this.modelRenderer.DrawModels(renderPlace,renderMaskL);
		this.rocketRenderer.Update(renderPlace);
		this.rocketRenderer.Draw(renderPlace);
	}

	public void DrawPost()
	{
		if (GameCamera.sceneIndex == 2)
		{
			return;
		}
		Shader.SetGlobalInt("_Global_DS_RenderPlace", (int) renderPlace);
		Shader.SetGlobalInt( "_Global_DS_MaskS", renderMaskS);
        Shader.SetGlobalInt("_Global_DS_MaskL", renderMaskL);

        // Only the swarm has a post pass, and unlike DrawModel it runs for every render place.
        this.swarm.DrawPost(renderPlace, renderMaskS);
	}

	public GameData gameData;

	public StarData starData;

	public Color sunColor = Color.white;

	public Color emissionColor = Color.white;

	/// <summary>
	/// Orbit limits in the same units as layer radii, set in Init. QueryLayerRadius and the Check
	/// methods keep layers between min and max and at least 2200 from avoidOrbitRadius.
	/// </summary>
	public float defOrbitRadius;

	public float minOrbitRadius;

	public float maxOrbitRadius;

	public float avoidOrbitRadius;

	/// <summary>
	/// Set from the star's mass in Init. A layer at radius r turns at sqrt(gravity / r) / r,
	/// converted to degrees.
	/// </summary>
	public float gravity;

	public const int kMaxLayerCount = 10;

	/// <summary>
	/// Minimum spacing between layer radii. The checks compare against 999.95, so a gap of exactly
	/// this value is allowed.
	/// </summary>
	public const float kMinOrbitInterval = 1000f;

	public int randSeed;

	public DysonSwarm swarm;

	public int layerCount;

	/// <summary>
	/// Non-empty entries first, in ascending radius order. layersIdBased maps ids to the same
	/// layers, and both arrays must be updated together.
	/// </summary>
	public DysonSphereLayer[] layersSorted;

	public DysonSphereLayer[] layersIdBased;

	/// <summary>
	/// Slot 0 is unused; slot i is live when rocketPool[i].id equals i.
	/// </summary>
	public DysonRocket[] rocketPool;

	public int rocketCapacity;

	/// <summary>
	/// Stack of freed rocket slots; rocketRecycleCursor is its height.
	/// </summary>
	public int[] rocketRecycle;

	public int rocketCursor = 1;

	public int rocketRecycleCursor;

	/// <summary>
	/// After ArrangeAutoNodes or CheckAutoNodes, the first autoNodeCount entries are non-null and
	/// the rest are null.
	/// </summary>
	public DysonNode[] autoNodes;

	public int autoNodeCount;

	public const int kAutoNodeMax = 8;

	/// <summary>
	/// One record per node, whose index is stored in node.rid; the pool is mirrored in nrdBuffer
	/// for the shaders.
	/// </summary>
	public DysonNodeRData[] nrdPool;

	public int nrdCapacity;

	public int[] nrdRecycle;

	public int nrdCursor = 1;

	public int nrdRecycleCursor;

	public DysonSphereSegmentRenderer modelRenderer;

	public DysonRocketRenderer rocketRenderer;

	public ComputeBuffer nrdBuffer;

	/// <summary>
	/// Sphere total for the current tick, rebuilt in BeforeGameTick from the swarm and every layer.
	/// </summary>
	public long energyGenCurrentTick;

	public long energyReqCurrentTick;

	public float grossRadius;

	public long energyGenPerSail;

	public long energyGenPerNode;

	public long energyGenPerFrame;

	public long energyGenPerShell;

	/// <summary>
	/// Registers of the factory chosen in Init; ConstructSp counts built pieces here.
	/// </summary>
	public int[] productRegister;

	public int[] consumeRegister;

	/// <summary>
	/// Shared by all spheres; the draw methods pass it to shaders and renderers.
	/// </summary>
	public static ERenderPlace renderPlace;
}
