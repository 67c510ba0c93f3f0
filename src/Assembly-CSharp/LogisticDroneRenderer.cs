using System;

public class LogisticDroneRenderer
{
	public PlanetTransport transport;

	public int droneCount;

	public LogisticDroneRenderer(PlanetTransport _transport)
	{
		this.transport = _transport;
	}

	public void Update()
	{
		this.droneCount = 0;
	}

	public void Draw()
	{
	}
}
