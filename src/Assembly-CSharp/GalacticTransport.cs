using System;

public class GalacticTransport
{
	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.shipRenderer = new LogisticShipRenderer(this);
	}

	public GameData gameData;

	public LogisticShipRenderer shipRenderer;
}
