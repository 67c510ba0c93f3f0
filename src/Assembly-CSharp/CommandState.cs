/*
 * Plain struct of a command's type, mode, stage and state, its planet context, a raycast and three
 * points.
 */
using UnityEngine;

public struct CommandState
{
	public ECommand type;

	public int mode;

	public int stage;

	public int state;

	public int refId;

	public bool onPlanet;

	public PlanetData planetData;

	public PlanetFactory factory;

	public Transform planetTrans;

	public RaycastLogic raycast;

	public Vector3 origin;

	public Vector3 target;

	public Vector3 test;
}
