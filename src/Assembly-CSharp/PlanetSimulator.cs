/*
 * Places one planet's GameObject in the scene and gives it a sphere collider for terrain.
 * SetPlanetData must run first; it ties the PlanetData and the GameObject to each other and
 * creates the collider child. UpdateUniversalPosition then reads the shared planetData and
 * GameMain.localPlanet to set the transform. The local planet sits at the origin with no rotation.
 * Any other planet is placed relative to the local planet, or relative to the player when there is
 * none, and its position and scale come from UniverseSimulator.VirtualMapping.
 */
using System;
using UnityEngine;

public class PlanetSimulator : MonoBehaviour
{
	public void SetPlanetData(PlanetData planet)
	{
		this.planetData = planet;
		// The link is set both ways, so code holding only the PlanetData can reach this object.
		this.planetData.gameObject = base.gameObject;
		base.gameObject.name = planet.displayName;
		GameObject terrain = new GameObject("Terrain"); // the terrain's collider: a sphere through the ground under the player stands in for its mesh
		terrain.layer = 9;
		terrain.transform.SetParent(base.transform, false);
		this.terrainCollider = terrain.AddComponent<SphereCollider>();
		this.terrainCollider.radius = planet.realRadius;
	}

	public void UpdateUniversalPosition(Vector3 playerLPos, VectorLF3 playerUPos, Vector3 cameraPos)
	{
		// Returns before any transform is touched, so an unloaded planet keeps its last pose.
		if (this.planetData == null || !this.planetData.loaded)
		{
			return;
		}
		PlanetData localPlanet = GameMain.localPlanet;
		if (this.planetData == localPlanet)
		{
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
			base.transform.localScale = Vector3.one;
			// The collider's radius tracks the ground height under the player, so it changes every
			// update while the player moves.
			this.terrainCollider.radius = RaycastLogic.GroundHeight(localPlanet, playerLPos);
			return;
		}
		VectorLF3 vectorLF = this.planetData.uPosition;
		Quaternion quaternion = this.planetData.runtimeRotation;
		if (localPlanet != null)
		{
			// The offset from the local planet is turned into that planet's own frame, because the
			// local planet is drawn unrotated at the origin.
			vectorLF = Maths.QInvRotateLF(localPlanet.runtimeRotation, vectorLF - localPlanet.uPosition);
			quaternion = Quaternion.Inverse(localPlanet.runtimeRotation) * quaternion;
		}
		else
		{
			// With no local planet, the player's universe position is the origin.
			vectorLF -= playerUPos;
		}
		Vector3 localPosition;
		float num;
		// The mapping returns the drawn position and a uniform scale for the transform.
		UniverseSimulator.VirtualMapping(vectorLF.x, vectorLF.y, vectorLF.z, cameraPos, out localPosition, out num);
		base.transform.localPosition = localPosition;
		base.transform.localRotation = quaternion;
		base.transform.localScale = new Vector3(num, num, num);
	}

	public static bool sOptionCastShadow = true;

	public PlanetData planetData;

	private SphereCollider terrainCollider;
}
