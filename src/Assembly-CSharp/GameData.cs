using System;
using System.IO;
using UnityEngine;

public class GameData
{
	public void NewGame(GameDesc _gameDesc)
	{
		this.gameDesc = _gameDesc;
		this.galaxy = UniverseGen.CreateGalaxy(this.gameDesc);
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
		this.localStar = this.galaxy.StarById(this.galaxy.birthStarId);
		this.localPlanet = this.galaxy.PlanetById(this.galaxy.birthPlanetId);
		this.mainPlayer = Player.Create(this, this.gameDesc.playerProto);
		if (this.mainPlayer != null)
		{
			this.mainPlayer.SetForNewGame();
		}
		this.guideComplete = false;
		this.guideRunning = false;
		this.DetermineRelative();
	}

	public void SetReady()
	{
		if (this.mainPlayer != null)
		{
			this.mainPlayer.SetReady();
		}
		this.DetermineRelative();
	}

	public void StartStandardModeGuide()
	{
		this.SkipStandardModeGuide();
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
	}

	public DysonSphere CreateDysonSphere(int starIndex)
	{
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
		this.galaxy.UpdatePoses((double)time / 60.0);
		if (this.guideRunning && this.guideMission != null)
		{
			this.guideMission.GameTick(time);
		}
		this.CollectFactories();
		for (int i = 0; i < this.factoryCount; i++)
		{
			if (this.factories[i] != null)
			{
				this.factories[i].BeforeGameTick(time);
			}
		}
		for (int j = 0; j < this.dysonSpheres.Length; j++)
		{
			if (this.dysonSpheres[j] != null)
			{
				this.dysonSpheres[j].BeforeGameTick(time);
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
		if (this.mainPlayer != null)
		{
			this.mainPlayer.GameTick(time);
		}
		this.statistics.GameTick(time);
		this.statistics.AfterTick();
		this.DetermineRelative();
	}

	public void Export(BinaryWriter w)
	{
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
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.gameDesc = new GameDesc();
		this.gameDesc.Import(r);
		GameMain.gameTick = r.ReadInt64();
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
		this.guideComplete = r.ReadBoolean();
		this.guideRunning = false;
		this.localStar = this.galaxy.StarById(r.ReadInt32());
		this.localPlanet = this.galaxy.PlanetById(r.ReadInt32());
		if (r.ReadBoolean())
		{
			this.mainPlayer = Player.Create(this, this.gameDesc.playerProto);
			this.mainPlayer.Import(r);
		}
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int num2 = r.ReadInt32();
			this.factories[num2] = new PlanetFactory();
			this.factories[num2].Import(num2, this, r);
		}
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
		this.DetermineRelative();
	}

	private void AssignFactoryIndices()
	{
		int num = 0;
		for (int i = 0; i < this.galaxy.starCount; i++)
		{
			for (int j = 0; j < this.galaxy.stars[i].planetCount; j++)
			{
				this.galaxy.stars[i].planets[j].factoryIndex = num++;
			}
		}
		this.factories = new PlanetFactory[num];
		this.factoryCount = num;
	}

	private void CollectFactories()
	{
		for (int i = 0; i < this.galaxy.starCount; i++)
		{
			for (int j = 0; j < this.galaxy.stars[i].planetCount; j++)
			{
				PlanetData planetData = this.galaxy.stars[i].planets[j];
				if (planetData.factory != null && planetData.factoryIndex >= 0 && planetData.factoryIndex < this.factoryCount)
				{
					this.factories[planetData.factoryIndex] = planetData.factory;
				}
			}
		}
	}

	public void Destroy()
	{
		if (this.mainPlayer != null)
		{
			this.mainPlayer.Free();
			this.mainPlayer = null;
		}
		for (int i = 0; i < this.dysonSpheres.Length; i++)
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
		this.localStar = null;
		this.localPlanet = null;
	}

	public GameDesc gameDesc;

	public GalaxyData galaxy;

	public GameHistoryData history;

	public GameStatData statistics;

	public DysonSphere[] dysonSpheres;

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

	public bool disableController;

	public bool hidePlayerModel;

	public byte[] screenShot;
}
