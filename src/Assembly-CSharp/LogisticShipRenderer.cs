using System;
using UnityEngine;

public class LogisticShipRenderer
{
	public LogisticShipRenderer(GalacticTransport _transport)
	{
		this.transport = _transport;
		this.shipsArr = new ShipRenderingData[16];
	}

	public GalacticTransport transport;

	public ShipRenderingData[] shipsArr;

	public int shipCount;
}
