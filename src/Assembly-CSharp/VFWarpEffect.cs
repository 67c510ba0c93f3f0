/*
 * Component holding references to the player, sail movement, game data, universe simulator and
 * galaxy.
 */
using System;
using UnityEngine;

public class VFWarpEffect : MonoBehaviour
{
	public Player player;

	public PlayerMove_Sail actionSail;

	public GameData gameData;

	public UniverseSimulator univsim;

	public GalaxyData galaxy;
}
