using System;
using UnityEngine;

public class PlanetSimulator : MonoBehaviour
{
	public void SetPlanetData(PlanetData planet)
	{
		this.planetData = planet;
		this.planetData.gameObject = base.gameObject;
		base.gameObject.name = planet.displayName;
	}

	public void UpdateUniversalPosition(Vector3 playerLPos, VectorLF3 playerUPos, Vector3 cameraPos)
	{
		if (this.planetData == null || GameMain.data == null)
		{
			return;
		}
		if (this.planetData == GameMain.localPlanet)
		{
			base.transform.position = Vector3.zero;
			base.transform.rotation = Quaternion.identity;
			return;
		}
		Quaternion relativeRot = GameMain.data.relativeRot;
		base.transform.position = Maths.QInvRotateLF(relativeRot, this.planetData.uPosition - GameMain.data.relativePos);
		base.transform.rotation = Quaternion.Inverse(relativeRot) * this.planetData.runtimeRotation;
	}

	public static bool sOptionCastShadow = true;

	public PlanetData planetData;
}
