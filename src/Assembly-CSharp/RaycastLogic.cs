using System;
using UnityEngine;

public class RaycastLogic
{
	public PlanetData planet;

	public EntityData castEntity;

	public PrebuildData castPrebuild;

	public VeinData castVein;

	public VegeData castVege;

	public ColliderData castCollider;

	public RCHCPU castHit;

	public Vector3 castObjectPos;

	public Vector3 castObjectSize;

	public RaycastData[] castAll;

	public int castAllCount;

	public RaycastLogic(PlanetData _planet)
	{
		this.planet = _planet;
		this.castAll = new RaycastData[64];
	}

	public void Free()
	{
		this.planet = null;
		this.castAll = null;
		this.castAllCount = 0;
	}
}
