/*
 * Holds ship rendering entries, sixteen slots to start, and a ship count.
 */
using System;

public class LogisticShipRenderer
{
	public ShipRenderingData[] shipsArr = new ShipRenderingData[16];

	public int shipCount;
}
