using System;

public class CustomMission
{
	public virtual void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.elapseTime = 0f;
	}

	public virtual void GameTick(long time)
	{
		this.elapseTime += 0.016666668f;
	}

	public virtual void Free()
	{
		this.gameData = null;
	}

	public GameData gameData;

	public float elapseTime;
}
