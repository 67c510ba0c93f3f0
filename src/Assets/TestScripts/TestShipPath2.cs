/*
 * Holds settings for a ship route between two planets with docks; Start places the state at dock A
 * with zero dock time and stage −2, and LateUpdate does nothing.
 */
using UnityEngine;

public class TestShipPath2 : MonoBehaviour
{
	private void Start()
	{
		this.currDock = this.dockA;
		this.dockTime = 0.0;
		this.stage = -2;
	}

	private void LateUpdate()
	{
	}

	public Transform planetA;

	public Transform planetB;

	public Transform dockA;

	public Transform dockB;

	public int dir;

	public double liftAmount = 0.5;

	public double maxSpeedSpace = 5.0;

	public double maxSpeedOrbit = 1.0;

	public double maxSpeedDock = 1.0;

	public Transform currDock;

	public double dockTime;

	public int stage = -2;
}
