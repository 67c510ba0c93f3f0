/*
 * Base class for scripted missions. Init caches the game data, main player, its controller and the
 * local planet, and resets the timer. The other hooks are empty virtuals for subclasses, and Free
 * drops the cached references.
 */
using System;

public class CustomMission
{
	public virtual void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.player = this.gameData.mainPlayer;
		this.controller = this.player.controller;
		this.localPlanet = this.gameData.localPlanet;
		this.forceLocalPlanet = false;
		this.elapseTime = 0f;
	}

	public virtual void Skip(GameData _gameData)
	{
		this.gameData = _gameData;
	}

	public virtual void Free()
	{
		this.gameData = null;
		this.player = null;
		this.controller = null;
		this.localPlanet = null;
	}

	public virtual void Start()
	{
	}

	public virtual void End()
	{
	}

	public virtual void BeforeStartGame()
	{
	}

	public virtual void GameTick()
	{
		// Adds 1/60 of a second on each call.
		this.elapseTime += 0.016666668f;
	}

	public GameData gameData;

	public Player player;

	public PlayerController controller;

	public PlanetData localPlanet;

	public bool forceLocalPlanet;

	public float elapseTime;
}
