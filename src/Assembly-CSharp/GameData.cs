/*
 * Owns the state of one game: settings, the galaxy built from them, research history, statistics,
 * warnings, dyson spheres by star index, planet factories, the main player and preferences.
 * NewGame and Import build the same objects, Import filling them from a stream that Export writes
 * in the same order. GameTick runs one simulation step over all of them in a fixed order, then
 * re-checks which planet is local. NewGame, Import, SetReady, GameTick and the arrive and leave
 * methods end with DetermineRelative, which sets relativePos and relativeRot from the local planet
 * or the player.
 */
using System;
using System.IO;
using UnityEngine;

public class GameData
{
	public void NewGame(GameDesc _gameDesc)
	{
		this.gameDesc = _gameDesc;
		this.galaxy = UniverseGen.CreateGalaxy(this.gameDesc);
		// One optional sphere per star index; here they are made only on demand by
		// CreateDysonSphere.
		this.dysonSpheres = new DysonSphere[this.galaxy.starCount];
		this.AssignFactoryIndices();
		this.galacticTransport = new GalacticTransport();
		this.galacticTransport.Init(this);
		this.history = new GameHistoryData();
		this.history.Init(this);
		this.history.SetForNewGame();
		this.statistics = new GameStatData();
		this.statistics.Init(this);
		this.statistics.SetForNewGame();
		this.warningSystem = new WarningSystem(this);
		// The local star and planet start at the galaxy's birth ids; an id that doesn't resolve
		// gives null.
		this.localStar = this.galaxy.StarById(this.galaxy.birthStarId);
		this.localPlanet = this.galaxy.PlanetById(this.galaxy.birthPlanetId);
		// Player.Create may return null, and the later uses of mainPlayer in this class check for
		// that.
		this.mainPlayer = Player.Create(this, this.gameDesc.playerProto);
		if (this.mainPlayer != null)
		{
			this.mainPlayer.SetForNewGame();
		}
		this.preferences = new GamePrefsData();
		this.preferences.Init(this);
		this.preferences.SetForNewGame();
		this.guideComplete = false;
		this.guideRunning = false;
		this.DetermineRelative();
	}

	public void SetReady()
	{
		if (this.mainPlayer != null)
		{
			GameMain.universeSimulator.GameTick(GameMain.gameTime); // the planets and their objects stand as at the loaded tick, not at time 0
			if (this.mainPlayer.planetId != 0)
			{
				Vector3 position = this.mainPlayer.position;
				this.mainPlayer.planetId = this.mainPlayer.planetId; // a loaded player stands on its planet, whose object is there now, where it was saved
				this.mainPlayer.position = position;
			}
			this.mainPlayer.SetReady();
		}
		this.DetermineRelative();
	}

	public void StartStandardModeGuide()
	{
		this.guideMission = new GuideMissionStandardMode();
		this.guideMission.Init(this);
		this.guideRunning = true;
		this.guideComplete = false;
		this.guideMission.Start();
	}

	public void SkipStandardModeGuide()
	{
		if (this.guideMission != null)
		{
			this.guideMission.Free();
			this.guideMission = null;
		}
		this.guideRunning = false;
		this.guideComplete = true;
		// Skip is called on a fresh mission object, since any running one has already been freed.
		new GuideMissionStandardMode().Skip(this);
	}

	public void EndStandardModeGuide(bool complete)
	{
		if (this.guideMission != null)
		{
			// BeforeStartGame runs before End, and Free last; with no running mission only the
			// flags change.
			this.guideMission.BeforeStartGame();
			this.guideMission.End();
			this.guideMission.Free();
			this.guideMission = null;
		}
		this.guideRunning = false;
		this.guideComplete = complete;
	}

	public void InitLandingPlace()
	{
		if (this.localPlanet == null || this.mainPlayer == null)
		{
			return;
		}
		// The landing spot is a planet-local vector: rotating it by the planet's rotation and
		// adding the planet's position gives the universe position. The player's up is that
		// vector's direction, so it stands on the surface, facing along the vector crossed with
		// world up.
		Vector3 vector = this.localPlanet.DefaultLandingPos(0.0);
		this.mainPlayer.movementState = EMovementState.Walk;
		this.mainPlayer.uVelocity = VectorLF3.zero;
		this.mainPlayer.uPosition = this.localPlanet.uPosition + Maths.QRotateLF(this.localPlanet.runtimeRotation, vector);
		this.mainPlayer.uRotation = this.localPlanet.runtimeRotation * Quaternion.LookRotation(Vector3.Cross(vector, Vector3.up).normalized, vector.normalized);
		this.ArrivePlanet(this.localPlanet);
	}

	public void ArrivePlanet(PlanetData planet)
	{
		this.localPlanet = planet;
		if (this.mainPlayer != null)
		{
			this.mainPlayer.planetId = planet.id;
		}
		// Activating the factory model comes before DetermineRelative, which then takes this
		// planet as origin.
		PlanetModelingManager.ActivateFactoryModel(planet);
		this.DetermineRelative();
	}

	public void LeavePlanet()
	{
		if (this.localPlanet != null && this.localPlanet.factoryModel != null)
		{
			// The planet's factory model is freed, its object destroyed, and the reference
			// dropped.
			this.localPlanet.factoryModel.Free();
			UnityEngine.Object.Destroy(this.localPlanet.factoryModel.gameObject);
			this.localPlanet.factoryModel = null;
		}
		this.localPlanet = null;
		if (this.mainPlayer != null)
		{
			this.mainPlayer.planetId = 0;
		}
		this.DetermineRelative();
	}

	// in space flight the planet (or star) that the player comes near becomes the local one, and stops being it when left behind
	private void DetermineLocalPlanet()
	{
		// Only runs while the player is sailing.
		if (this.mainPlayer == null || !this.mainPlayer.sailing)
		{
			return;
		}
		VectorLF3 uPosition = this.mainPlayer.uPosition;
		if (this.localPlanet != null)
		{
			// Leaving needs more than radius plus 800, while arriving needs less than radius plus
			// 600, so between the two nothing changes; at radius plus 700 the player keeps
			// whatever state it had.
			if ((uPosition - this.localPlanet.uPosition).magnitude > (double)this.localPlanet.realRadius + 800.0)
			{
				this.LeavePlanet();
			}
			return;
		}
		// No new star or planet is picked up while warping, though leaving above still works.
		if (this.mainPlayer.warping)
		{
			return;
		}
		for (int i = 0; i < this.galaxy.starCount; i++)
		{
			StarData star = this.galaxy.stars[i];
			// Any star other than the current one within 2,400,000 becomes local and is loaded;
			// with several in range, the last in array order wins.
			if (star != this.localStar && (uPosition - star.uPosition).magnitude < 2400000.0)
			{
				this.localStar = star;
				star.Load();
			}
		}
		if (this.localStar == null)
		{
			return;
		}
		for (int j = 0; j < this.localStar.planetCount; j++)
		{
			PlanetData planet = this.localStar.planets[j];
			// Only loaded planets count, and the first one in range is arrived at, ending the
			// search.
			if (planet.loaded && (uPosition - planet.uPosition).magnitude < (double)planet.realRadius + 600.0)
			{
				this.ArrivePlanet(planet);
				return;
			}
		}
	}

	public DysonSphere CreateDysonSphere(int starIndex)
	{
		// Out-of-range indices give null, and repeat calls return the same sphere.
		if (starIndex < 0 || starIndex >= this.dysonSpheres.Length)
		{
			return null;
		}
		if (this.dysonSpheres[starIndex] == null)
		{
			this.dysonSpheres[starIndex] = new DysonSphere();
			this.dysonSpheres[starIndex].Init(this, this.galaxy.stars[starIndex]);
			this.dysonSpheres[starIndex].ResetNew();
		}
		return this.dysonSpheres[starIndex];
	}

	public void DetermineRelative()
	{
		// With a local planet, the origin is its position and rotation; otherwise it is the
		// player's position with no rotation, or zero without a player.
		if (this.localPlanet != null)
		{
			this.relativePos = this.localPlanet.uPosition;
			this.relativeRot = this.localPlanet.runtimeRotation;
		}
		else
		{
			this.relativePos = (this.mainPlayer != null) ? this.mainPlayer.uPosition : VectorLF3.zero;
			this.relativeRot = Quaternion.identity;
		}
	}

	public void GameTick(long time)
	{
		this.statistics.PrepareTick();
		// Tick count becomes pose time by dividing by 60, so tick 3600 gives 60.0.
		this.galaxy.UpdatePoses((double)time / 60.0);
		if (this.guideRunning && this.guideMission != null)
		{
			this.guideMission.GameTick();
		}
		// The local planet's physics and audio run only once its factory is loaded; their GameTick
		// comes before the player's tick and their Update after it.
		PlanetData planet = (this.localPlanet != null && this.localPlanet.factoryLoaded) ? this.localPlanet : null;
		if (planet != null)
		{
			planet.physics.GameTick();
			planet.audio.GameTick();
		}
		if (this.mainPlayer != null)
		{
			this.mainPlayer.GameTick(time);
		}
		if (planet != null)
		{
			planet.physics.Update();
			planet.audio.Update();
		}
		// Refreshes the factory table from the planets before the loops below read it.
		this.CollectFactories();
		for (int j = 0; j < this.dysonSpheres.Length; j++)
		{
			if (this.dysonSpheres[j] != null)
			{
				this.dysonSpheres[j].BeforeGameTick(time);
			}
		}
		// Every factory runs BeforeGameTick before any factory runs GameTick; dyson spheres run
		// BeforeGameTick ahead of both and GameTick after both.
		for (int i = 0; i < this.factoryCount; i++)
		{
			if (this.factories[i] != null)
			{
				this.factories[i].BeforeGameTick(time);
			}
		}
		for (int k = 0; k < this.factoryCount; k++)
		{
			if (this.factories[k] != null)
			{
				this.factories[k].GameTick(time);
			}
		}
		for (int l = 0; l < this.dysonSpheres.Length; l++)
		{
			if (this.dysonSpheres[l] != null)
			{
				this.dysonSpheres[l].GameTick(time);
			}
		}
		this.warningSystem.GameTick(time);
		// The local planet is re-checked after the simulation, and DetermineRelative runs last on
		// the result.
		this.DetermineLocalPlanet();
		this.statistics.GameTick(time);
		this.statistics.AfterTick();
		this.DetermineRelative();
	}

	public void OnDraw()
	{
		// Only the local star's sphere is drawn, and only when the render place is Universe.
		DysonSphere dysonSphere = (this.localStar != null) ? this.dysonSpheres[this.localStar.index] : null;
		if (dysonSphere != null && DysonSphere.renderPlace == ERenderPlace.Universe)
		{
			dysonSphere.DrawModel();
		}
	}

	public void Export(BinaryWriter w)
	{
		// Layout: version 0, settings, tick, history, statistics, guide flag, and local star and
		// planet ids (0 for none). Then a player flag and the player, the count of non-null
		// factories with each one's index and data, and the sphere count with a flag and data per
		// sphere. Preferences come last, and Import reads the same order.
		w.Write(0);
		this.gameDesc.Export(w);
		w.Write(GameMain.gameTick);
		this.history.Export(w);
		this.statistics.Export(w);
		w.Write(this.guideComplete);
		w.Write(this.localStar != null ? this.localStar.id : 0);
		w.Write(this.localPlanet != null ? this.localPlanet.id : 0);
		w.Write(this.mainPlayer != null);
		if (this.mainPlayer != null)
		{
			this.mainPlayer.Export(w);
		}
		// Two passes over the factories, because the count has to precede the entries.
		this.CollectFactories();
		int num = 0;
		for (int i = 0; i < this.factoryCount; i++)
		{
			if (this.factories[i] != null)
			{
				num++;
			}
		}
		w.Write(num);
		for (int j = 0; j < this.factoryCount; j++)
		{
			if (this.factories[j] != null)
			{
				w.Write(j);
				this.factories[j].Export(w);
			}
		}
		w.Write(this.dysonSpheres.Length);
		for (int m = 0; m < this.dysonSpheres.Length; m++)
		{
			w.Write(this.dysonSpheres[m] != null);
			if (this.dysonSpheres[m] != null)
			{
				this.dysonSpheres[m].Export(w);
			}
		}
		this.preferences.CollectComplete();
		this.preferences.Export(w);
	}

	public void Import(BinaryReader r)
	{
		// The version is read and ignored.
		r.ReadInt32();
		this.gameDesc = new GameDesc();
		this.gameDesc.Import(r);
		GameMain.gameTick = r.ReadInt64();
		// The galaxy is rebuilt from the loaded settings, not read from the stream.
		this.galaxy = UniverseGen.CreateGalaxy(this.gameDesc);
		this.AssignFactoryIndices();
		this.galacticTransport = new GalacticTransport();
		this.galacticTransport.Init(this);
		this.history = new GameHistoryData();
		this.history.Init(this);
		this.history.Import(r);
		this.statistics = new GameStatData();
		this.statistics.Init(this);
		this.statistics.Import(r);
		this.warningSystem = new WarningSystem(this);
		this.guideComplete = r.ReadBoolean();
		this.guideRunning = false;
		this.localStar = this.galaxy.StarById(r.ReadInt32());
		// An id of 0 gives null through StarById and PlanetById.
		this.localPlanet = this.galaxy.PlanetById(r.ReadInt32());
		if (GameMain.gameTick == 0L && this.localPlanet == null) // left during the landing prologue: the loader lands it on the birth planet
		{
			this.localStar = this.galaxy.StarById(this.galaxy.birthStarId);
			this.localPlanet = this.galaxy.PlanetById(this.galaxy.birthPlanetId);
		}
		if (r.ReadBoolean())
		{
			this.mainPlayer = Player.Create(this, this.gameDesc.playerProto);
			this.mainPlayer.Import(r);
		}
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			// Each factory returns to its saved index, and factoryCount becomes one past the
			// highest; saved indices 0 and 3 give a count of 4, with slots 1 and 2 left null.
			int num2 = r.ReadInt32();
			this.factories[num2] = new PlanetFactory();
			this.factories[num2].Import(num2, this, r);
			this.factoryCount = Math.Max(this.factoryCount, num2 + 1);
		}
		// The array is sized from the file, and sphere j is bound to galaxy star j.
		this.dysonSpheres = new DysonSphere[r.ReadInt32()];
		for (int j = 0; j < this.dysonSpheres.Length; j++)
		{
			if (r.ReadBoolean())
			{
				this.dysonSpheres[j] = new DysonSphere();
				this.dysonSpheres[j].Init(this, this.galaxy.stars[j]);
				this.dysonSpheres[j].Import(r);
			}
		}
		this.preferences = new GamePrefsData();
		this.preferences.Init(this);
		this.preferences.Import(r);
		this.DetermineRelative();
	}

	private void AssignFactoryIndices()
	{
		// One slot per planet across all stars: two stars with 3 and 4 planets give 7.
		int num = 0;
		for (int i = 0; i < this.galaxy.starCount; i++)
		{
			for (int j = 0; j < this.galaxy.stars[i].planetCount; j++)
			{
				num++;
			}
		}
		this.factories = new PlanetFactory[num];
		this.factoryCount = 0; // a planet's factory takes the next index when it is made
	}

	private void CollectFactories()
	{
		for (int i = 0; i < this.galaxy.starCount; i++)
		{
			for (int j = 0; j < this.galaxy.stars[i].planetCount; j++)
			{
				PlanetData planetData = this.galaxy.stars[i].planets[j];
				// Planets whose factory index lies outside 0 to factoryCount - 1 are left out of
				// the table.
				if (planetData.factory != null && planetData.factoryIndex >= 0 && planetData.factoryIndex < this.factoryCount)
				{
					this.factories[planetData.factoryIndex] = planetData.factory;
				}
			}
		}
	}

	public void Destroy()
	{
		// Tears down in order: guide, player, spheres, statistics, preferences, warnings, then
		// each planet's audio and model objects and the audio pool. The galaxy and settings
		// remain.
		if (this.guideMission != null)
		{
			this.guideMission.Free();
			this.guideMission = null;
		}
		if (this.mainPlayer != null)
		{
			this.mainPlayer.Free();
			this.mainPlayer = null;
		}
		for (int i = 0; this.dysonSpheres != null && i < this.dysonSpheres.Length; i++)
		{
			if (this.dysonSpheres[i] != null)
			{
				this.dysonSpheres[i].Free();
				this.dysonSpheres[i] = null;
			}
		}
		if (this.statistics != null)
		{
			this.statistics.Free();
		}
		if (this.preferences != null)
		{
			this.preferences.Free();
			this.preferences = null;
		}
		if (this.warningSystem != null)
		{
			this.warningSystem.Free();
			this.warningSystem = null;
		}
		for (int j = 0; this.galaxy != null && j < this.galaxy.starCount; j++)
		{
			for (int k = 0; k < this.galaxy.stars[j].planetCount; k++)
			{
				PlanetData planet = this.galaxy.stars[j].planets[k];
				if (planet.factoryAudio != null)
				{
					planet.factoryAudio.Free();
					UnityEngine.Object.Destroy(planet.factoryAudio.gameObject);
					planet.factoryAudio = null;
				}
				if (planet.factoryModel != null)
				{
					// Deactivated first because Destroy only takes effect at the end of the frame.
					planet.factoryModel.gameObject.SetActive(false);
					UnityEngine.Object.Destroy(planet.factoryModel.gameObject);
					planet.factoryModel = null;
				}
			}
		}
		AudioPool.Destroy();
		this.localStar = null;
		this.localPlanet = null;
	}

	public GameDesc gameDesc;

	public GalaxyData galaxy;

	public GameHistoryData history;

	public GameStatData statistics;

	public WarningSystem warningSystem;

	public DysonSphere[] dysonSpheres;

	/// <summary>
	/// Indexed by planet factoryIndex; slots at or past factoryCount are unused.
	/// </summary>
	public PlanetFactory[] factories;

	public int factoryCount;

	public Player mainPlayer;

	public StarData localStar;

	public PlanetData localPlanet;

	public VectorLF3 relativePos;

	public Quaternion relativeRot = Quaternion.identity;

	public bool guideRunning;

	public bool guideComplete;

	public CustomMission guideMission;

	public GalacticTransport galacticTransport;

	public GamePrefsData preferences;

	public bool disableController;

	public bool hidePlayerModel;

	/// <summary>
	/// PNG bytes written by GameCamera.CaptureSaveScreenShot.
	/// </summary>
	public byte[] screenShot;
}
