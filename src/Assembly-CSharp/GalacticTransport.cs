/*
 * Holds a logistic ship renderer, made anew on each Init call.
 */
using System;

public class GalacticTransport
{
	public void Init(GameData _gameData)
	{
		this.shipRenderer = new LogisticShipRenderer();
	}

	public LogisticShipRenderer shipRenderer;
}
