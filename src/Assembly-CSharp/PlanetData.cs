/*
 * Describes one planet: its orbit, spin and size, its terrain and vein data, and the runtime
 * objects built once it is loaded. CalcPose turns a time into an orbit position and spin rotation,
 * adding the parent's position for moons, and the pose, velocity, sun and landing queries all
 * build on it. UpdateRuntimePose caches the pose for this tick and the next, 1/60 s apart, plus
 * universe positions scaled by 40000 around the star. ExportRuntime and ImportRuntime save and
 * restore terrain edits and vein data.
 */
using System;
using System.IO;
using UnityEngine;

public class PlanetData
{
	public string displayName
	{
		get
		{
			// An empty override falls back to the generated name.
			if (!string.IsNullOrEmpty(this.overrideName))
			{
				return this.overrideName;
			}
			return this.name;
		}
	}

	public float realRadius
	{
		get
		{
			// For example, radius 200 at scale 1.5 gives 300.
			return this.radius * this.scale;
		}
	}

	public Quaternion runtimeSystemRotation
	{
		get
		{
			// The orbit plane's rotation, then the spin axis tilted by obliquity about forward;
			// runtimeOrbitRotation must be set before any pose is computed.
			return this.runtimeOrbitRotation * Quaternion.AngleAxis(this.obliquity, Vector3.forward);
		}
	}

	public void Load()
	{
		PlanetModelingManager.LoadPlanet(this);
	}

	private void CalcPose(double time, out VectorLF3 pos, out Quaternion rot)
	{
		// Fraction of the orbit done: time over period plus the phase in degrees over 360. For
		// example, half a period with phase 90 gives 0.75; the fraction is kept in [0,1) and
		// turned into radians.
		double num = time / this.orbitalPeriod + (double)this.orbitPhase / 360.0;
		num = (num - Math.Floor(num)) * 6.2831853071795862;
		double num2 = time / this.rotationPeriod + (double)this.rotationPhase / 360.0;
		num2 = (num2 - Math.Floor(num2)) * 360.0;
		// A circle in the orbit plane, at orbitRadius, tilted by runtimeOrbitRotation.
		pos = Maths.QRotateLF(this.runtimeOrbitRotation, new VectorLF3(Math.Cos(num) * (double)this.orbitRadius, 0.0, Math.Sin(num) * (double)this.orbitRadius));
		// A moon adds its parent's position at the same time, recursively.
		if (this.orbitAroundPlanet != null)
		{
			VectorLF3 b;
			Quaternion quaternion;
			this.orbitAroundPlanet.CalcPose(time, out b, out quaternion);
			pos += b;
		}
		// The spin angle about down, applied inside the tilted system rotation.
		rot = this.runtimeSystemRotation * Quaternion.AngleAxis((float)num2, Vector3.down);
	}

	public Pose PredictPose(double time)
	{
		VectorLF3 v;
		Quaternion rotation;
		this.CalcPose(time, out v, out rotation);
		return new Pose(v, rotation);
	}

	public void UpdateRuntimePose(double time)
	{
		double num = time / this.orbitalPeriod + (double)this.orbitPhase / 360.0;
		// The same fractions as in CalcPose, kept in degrees within [0,360).
		this.runtimeOrbitPhase = (float)((num - Math.Floor(num)) * 360.0);
		double num2 = time / this.rotationPeriod + (double)this.rotationPhase / 360.0;
		this.runtimeRotationPhase = (float)((num2 - Math.Floor(num2)) * 360.0);
		this.CalcPose(time, out this.runtimePosition, out this.runtimeRotation);
		// The next tick's pose, 1/60 s ahead.
		this.CalcPose(time + 0.016666666666666666, out this.runtimePositionNext, out this.runtimeRotationNext);
		// Universe position: the star's position plus the orbit position times 40000.
		this.uPosition = this.star.uPosition + this.runtimePosition * 40000.0;
		this.uPositionNext = this.star.uPosition + this.runtimePositionNext * 40000.0;
		// Sun direction in the planet's own frame: the star lies at minus the orbit position,
		// turned back by the planet's rotation.
		this.runtimeLocalSunDirection = Maths.QInvRotate(this.runtimeRotation, -this.runtimePosition).normalized;
	}

	public VectorLF3 GetUniversalVelocityAtLocalPoint(double time, Vector3 localPoint)
	{
		VectorLF3 a;
		Quaternion q;
		this.CalcPose(time, out a, out q);
		VectorLF3 a2;
		Quaternion q2;
		this.CalcPose(time + 0.016666666666666666, out a2, out q2);
		// Velocity by finite difference: the world position of the local point now and 1/60 s
		// later, with the difference times 60.
		VectorLF3 a3 = a * 40000.0 + Maths.QRotateLF(q, localPoint);
		return (a2 * 40000.0 + Maths.QRotateLF(q2, localPoint) - a3) * 60.0;
	}

	public void GetLocalGeography(Vector3 localPos, double time, out int hemisphere, out bool tropic, out bool polar, out float sunAltitude, out float sunDeclination, out int dayNight, out float secondsToChange)
	{
		Vector3 normal = localPos.normalized;
		Vector3 sunDir = this.LocalSunDirection(time);
		// Radians become degrees via 57.29578; the clamps keep Asin defined despite rounding.
		float latitude = Mathf.Asin(Mathf.Clamp(normal.y, -1f, 1f)) * 57.29578f;
		sunDeclination = Mathf.Asin(Mathf.Clamp(sunDir.y, -1f, 1f)) * 57.29578f;
		sunAltitude = Mathf.Asin(Mathf.Clamp(Vector3.Dot(normal, sunDir), -1f, 1f)) * 57.29578f;
		hemisphere = ((latitude * sunDeclination >= 0f) ? 1 : -1);
		tropic = (Mathf.Abs(latitude) <= Mathf.Abs(sunDeclination));
		// Polar means the latitude lies within the sun's declination of a pole; tropic means it
		// lies within the declination of the equator.
		polar = (Mathf.Abs(latitude) >= 90f - Mathf.Abs(sunDeclination));
		dayNight = ((sunAltitude >= 0f) ? 1 : -1);
		// 1000000 remains when no day/night change is found within the search.
		secondsToChange = 1000000f;
		// The search spans at most one rotation period, capped at 100000 s, in 360 steps; for
		// example, a 3600 s day is checked every 10 s. A zero period gives step 0 and returns
		// early.
		double horizon = Math.Min(Math.Abs(this.rotationPeriod), 100000.0);
		double step = horizon / 360.0;
		if (step <= 0.0)
		{
			return;
		}
		double prev = 0.0;
		for (int i = 1; i <= 360; i++)
		{
			double t = step * (double)i;
			// At the first step where the sun's side flips, ten halvings narrow the crossing to
			// step/1024, about 0.01 s for a 10 s step.
			if ((Vector3.Dot(normal, this.LocalSunDirection(time + t)) >= 0f) != (dayNight > 0))
			{
				double lo = prev;
				double hi = t;
				for (int j = 0; j < 10; j++)
				{
					double mid = (lo + hi) * 0.5;
					if ((Vector3.Dot(normal, this.LocalSunDirection(time + mid)) >= 0f) != (dayNight > 0))
					{
						hi = mid;
					}
					else
					{
						lo = mid;
					}
				}
				// The later bound is reported, so the change has surely happened by then.
				secondsToChange = (float)hi;
				return;
			}
			prev = t;
		}
	}

	private Vector3 LocalSunDirection(double time)
	{
		VectorLF3 pos;
		Quaternion rot;
		this.CalcPose(time, out pos, out rot);
		return Maths.QInvRotate(rot, -pos).normalized;
	}

	public Vector3 DefaultLandingPos(double time)
	{
		// The surface point facing the sun, at realRadius from the centre.
		return this.LocalSunDirection(time) * this.realRadius;
	}

	public void NotifyFactoryLoaded()
	{
		if (this.onFactoryLoaded != null)
		{
			this.onFactoryLoaded(this);
		}
	}

	/// <summary>
	/// Lets a PlanetData be tested directly in conditions, as with if (planet).
	/// </summary>
	public static implicit operator bool(PlanetData planet)
	{
		return planet != null;
	}

	public void AddHeightMapModLevel(int index, int level)
	{
		// Only a raised level marks the meshes and land percent dirty; an equal or lower level
		// changes nothing.
		if (this.data.AddModLevel(index, level))
		{
			this.dirtyMeshes = true;
			this.landPercentDirty = true;
		}
	}

	public bool UpdateDirtyMeshes()
	{
		// Reads and clears the flag, so only the first caller after a change sees true.
		bool result = this.dirtyMeshes;
		this.dirtyMeshes = false;
		return result;
	}

	public void ExportRuntime(BinaryWriter w)
	{
		// Version 0, then the packed mod bytes, the vein amounts, and each vein group's type and
		// position; a group's count and amount are not written.
		w.Write(0);
		w.Write(this.data.modData.Length);
		w.Write(this.data.modData);
		w.Write(this.veinAmounts.Length);
		for (int i = 0; i < this.veinAmounts.Length; i++)
		{
			w.Write(this.veinAmounts[i]);
		}
		w.Write(this.veinGroups.Length);
		for (int j = 0; j < this.veinGroups.Length; j++)
		{
			w.Write((int)this.veinGroups[j].type);
			w.Write(this.veinGroups[j].pos.x);
			w.Write(this.veinGroups[j].pos.y);
			w.Write(this.veinGroups[j].pos.z);
		}
	}

	public void ImportRuntime(BinaryReader r)
	{
		r.ReadInt32();
		// The raw data is made anew from precision and radius, so both must be set before import;
		// heights and vertices stay empty until LoadPlanet computes them.
		this.data = new PlanetRawData(this.precision, this.radius);
		this.data.modData = r.ReadBytes(r.ReadInt32());
		this.veinAmounts = new long[r.ReadInt32()];
		for (int i = 0; i < this.veinAmounts.Length; i++)
		{
			this.veinAmounts[i] = r.ReadInt64();
		}
		this.veinGroups = new PlanetData.VeinGroup[r.ReadInt32()];
		for (int j = 0; j < this.veinGroups.Length; j++)
		{
			this.veinGroups[j].type = (EVeinType)r.ReadInt32();
			this.veinGroups[j].pos.x = r.ReadSingle();
			this.veinGroups[j].pos.y = r.ReadSingle();
			this.veinGroups[j].pos.z = r.ReadSingle();
		}
	}

	public GalaxyData galaxy;

	public StarData star;

	public int seed;

	public int index;

	public int id;

	public int orbitAround;

	public int number;

	public string name;

	public string overrideName;

	public float orbitRadius;

	public float orbitInclination;

	public float orbitLongitude;

	public double orbitalPeriod;

	public float orbitPhase;

	public float obliquity;

	public double rotationPeriod;

	public float rotationPhase;

	/// <summary>
	/// With precision 200, this default radius fixes the flat base height at 20020.
	/// </summary>
	public float radius = 200f;

	public float scale = 1f;

	public float sunDistance;

	public float ionHeight;

	public float windStrength;

	public float luminosity;

	public float landPercent;

	/// <summary>
	/// Set by AddHeightMapModLevel and LoadPlanet to ask for landPercent to be recomputed.
	/// </summary>
	public bool landPercentDirty;

	public double mod_x;

	public double mod_y;

	public float waterHeight;

	public int waterItemId;

	public bool levelized;

	public EPlanetType type;

	public EPlanetSingularity singularity;

	public int theme;

	/// <summary>
	/// Gives a stride of 402 and 161604 height samples in PlanetRawData.
	/// </summary>
	public int precision = 200;

	public string typeString;

	public string singularityString;

	public PlanetData orbitAroundPlanet;

	/// <summary>
	/// Sixteen vein amount slots by default; the import replaces the array with the saved length.
	/// </summary>
	public long[] veinAmounts = new long[16];

	public PlanetData.VeinGroup[] veinGroups = new PlanetData.VeinGroup[0];

	public int[] veinSpotsSketch;

	public int[] gasItems;

	public float[] gasSpeeds;

	public bool loaded;

	public bool factoryLoaded;

	/// <summary>
	/// -1 means no factory index yet; LoadPlanet then takes the next one from the game's factory
	/// count.
	/// </summary>
	public int factoryIndex = -1;

	public PlanetRawData data;

	public PlanetAuxData aux;

	public PlanetFactory factory;

	public PlanetPhysics physics;

	public PlanetAudio audio;

	public FactoryModel factoryModel;

	public FactoryAudio factoryAudio;

	public GameObject gameObject;

	public Cubemap heightmap;

	public Material atmosMaterial;

	public Material minimapMaterial;

	public AmbientDesc ambientDesc;

	public AudioClip ambientSfx;

	public float ambientSfxVolume;

	/// <summary>
	/// Set when terrain is modified and cleared by UpdateDirtyMeshes.
	/// </summary>
	public bool dirtyMeshes;

	public Quaternion runtimeOrbitRotation;

	public float runtimeOrbitPhase;

	public float runtimeRotationPhase;

	public VectorLF3 runtimePosition;

	public VectorLF3 runtimePositionNext;

	public Quaternion runtimeRotation;

	public Quaternion runtimeRotationNext;

	public Vector3 runtimeLocalSunDirection;

	public VectorLF3 uPosition;

	public VectorLF3 uPositionNext;

	public event Action<PlanetData> onFactoryLoaded;

	public struct VeinGroup
	{
		public EVeinType type;

		public Vector3 pos;

		public int count;

		public long amount;
	}
}
