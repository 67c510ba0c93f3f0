/*
 * Component holding references to the player, sail movement, game data and universe simulator.
 */
using System;
using UnityEngine;

public class VFSailEffect : MonoBehaviour
{
	public Player player;

	public PlayerMove_Sail actionSail;

	public GameData gameData;

	public UniverseSimulator univsim;
}
