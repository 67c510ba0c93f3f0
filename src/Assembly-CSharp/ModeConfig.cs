/*
 * A ScriptableObject asset of tuning numbers for a game mode: the player's inventory size and
 * items, the energy per tick of sails and Dyson nodes, frames and shells, and the mecha's power,
 * energy, level, speed, build area and drone values. It has no logic of its own, only serialized
 * fields.
 */
using System;
using UnityEngine;

public class ModeConfig : ScriptableObject
{
	/// <summary>
	/// The only field with a default in code; every other field stays zero or null until the asset
	/// sets it.
	/// </summary>
	public int playerPackageSize = 60;

	public IDCNT[] items;

	public long solarSailEnergyPerTick;

	public long dysonNodeEnergyPerTick;

	public long dysonFrameEnergyPerTick;

	public long dysonShellEnergyPerTick;

	public double mechaCoreEnergyCap;

	public double mechaCorePowerGen;

	public double mechaReactorPowerGen;

	public double mechaWalkPower;

	public double mechaJumpEnergy;

	public double mechaThrustPowerPerAcc;

	public double mechaWarpKeepingPowerPerSpeed;

	public double mechaWarpStartPowerPerSpeed;

	public double mechaMiningPower;

	public double mechaReplicatePower;

	public double mechaResearchPower;

	public double mechaDroneEjectEnergy;

	public double mechaDroneEnergyPerMeter;

	public int mechaCoreLevel;

	public int mechaThrusterLevel;

	public float mechaMiningSpeed;

	public float mechaReplicateSpeed;

	public float mechaWalkSpeed;

	public float mechaJumpSpeed;

	public float mechaSailSpeedMax;

	public float mechaWarpSpeedMax;

	public float mechaBuildArea;

	public int mechaDroneCount;

	public float mechaDroneSpeed;

	public int mechaDroneMovement;
}
