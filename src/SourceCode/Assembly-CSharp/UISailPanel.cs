/*
 * A per-frame sailing HUD that shows speed and either altitude or distance to a body, fills the
 * speed, altitude and warp bars, and drives two compass images. _OnOpen caches the game data and
 * main player, and _OnClose clears them, so _OnUpdate relies on the panel being open. In space,
 * distance goes to the nearest body, or to a body ahead of the velocity once one has stayed ahead
 * for over 2 seconds. Both compass materials get one direction and threshold for the local star
 * plus six planet slots, and any slot without a planet is cleared.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class UISailPanel : ManualBehaviour
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
		this.gameData = GameMain.data;
		this.player = GameMain.mainPlayer;
		// Zeroed so a target from an earlier opening doesn't count toward the 2-second hold.
		this.targetTime = 0f;
	}

	protected override void _OnClose()
	{
		this.gameData = null;
		this.player = null;
	}

	protected override void _OnUpdate()
	{
		StarData localStar = this.gameData.localStar;
		PlanetData localPlanet = this.gameData.localPlanet;
		float deltaTime = Time.deltaTime;
		PlayerMove_Sail controller = this.player.controller.actionSail;
		VectorLF3 visualVelocity = controller.visual_uvel;
		double sailSpeed;
		double displaySpeed;
		// While warping, the shown number adds the warp velocity, but the speed bar uses only the
		// visual velocity.
		if (this.player.warping)
		{
			sailSpeed = visualVelocity.magnitude;
			VectorLF3 totalVelocity = visualVelocity + controller.currentWarpVelocity;
			displaySpeed = totalVelocity.magnitude;
		}
		else
		{
			sailSpeed = (displaySpeed = visualVelocity.magnitude);
		}
		double distance = 0.0;
		string distanceLabel = string.Empty;
		if (localPlanet != null)
		{
			distanceLabel = "高度".Translate() + "\r\n";
			// Altitude is the length of player.position minus the planet's realRadius; the target
			// hold is reset.
			distance = (double)this.player.position.magnitude - localPlanet.realRadius;
			this.targetTime = 0f;
		}
		else
		{
			// Both targets and nearest bodies keep running minimums shared across the planet and
			// star loops, so the closest body of either kind wins. If there are no bodies, both
			// stay at 1E+30.
			double targetDistance = 1E+30;
			double nearestDistance = 1E+30;
			bool hasTarget = false;
			VectorLF3 normalized = this.player.uVelocity.normalized;
			double minTargetDistance = 1E+30;
			double minNearestDistance = 1E+30;
			for (int i = 0; i < ((localStar != null) ? localStar.planetCount : 0); i++)
			{
				VectorLF3 planetDir = localStar.planets[i].uPosition - this.player.uPosition;
				double planetDist = planetDir.magnitude;
				planetDir.x /= planetDist;
				planetDir.y /= planetDist;
				planetDir.z /= planetDist;
				double planetDot = planetDir.x * normalized.x + planetDir.y * normalized.y + planetDir.z * normalized.z;
				planetDist -= localStar.planets[i].realRadius;
				// A body counts as a target only when the direction to it has a dot product above
				// 0.9986 with the normalized velocity.
				if (planetDot > 0.9986 && planetDist < minTargetDistance)
				{
					targetDistance = planetDist;
					hasTarget = true;
					minTargetDistance = planetDist;
				}
				if (planetDist < minNearestDistance)
				{
					nearestDistance = planetDist;
					minNearestDistance = planetDist;
				}
			}
			GalaxyData galaxy = this.gameData.galaxy;
			for (int j = 0; j < galaxy.starCount; j++)
			{
				VectorLF3 starDir = galaxy.stars[j].uPosition - this.player.uPosition;
				double starDist = starDir.magnitude;
				starDir.x /= starDist;
				starDir.y /= starDist;
				starDir.z /= starDist;
				double starDot = starDir.x * normalized.x + starDir.y * normalized.y + starDir.z * normalized.z;
				// Stars are measured to viewRadius minus 120 rather than to a real surface.
				starDist -= (double)(galaxy.stars[j].viewRadius - 120f);
				if (starDot > 0.9986 && starDist < minTargetDistance)
				{
					targetDistance = starDist;
					hasTarget = true;
					minTargetDistance = starDist;
				}
				if (starDist < minNearestDistance)
				{
					nearestDistance = starDist;
					minNearestDistance = starDist;
				}
			}
			// The hold keeps counting while any target exists, even if it becomes a different
			// body, and resets only when none is ahead.
			if (hasTarget)
			{
				this.targetTime += deltaTime;
			}
			else
			{
				this.targetTime = 0f;
			}
			if (this.targetTime > 2f)
			{
				distanceLabel = "目标距离".Translate() + "\r\n";
				distance = targetDistance;
			}
			else
			{
				distanceLabel = "最近天体".Translate() + "\r\n";
				distance = nearestDistance;
			}
		}
		// Speed and distance share three tiers: under 10000 the value is rounded to an integer;
		// under 600000 it is divided by 40000; above that it is divided by 2400000, both with two
		// decimals. Example: 500000 shows 12.50.
		if (displaySpeed < 10000.0)
		{
			this.speedValueText.text = ((int)(displaySpeed + 0.5)).ToString();
			this.speedLabelText.text = "航行速度".Translate();
		}
		else if (displaySpeed < 600000.0)
		{
			this.speedValueText.text = (displaySpeed / 40000.0).ToString("0.00");
			this.speedLabelText.text = "速度日地距".Translate();
		}
		else
		{
			this.speedValueText.text = (displaySpeed / 2400000.0).ToString("0.00");
			this.speedLabelText.text = "速度光年".Translate();
		}
		if (distance < 10000.0)
		{
			this.altValueText.text = ((int)(distance + 0.5)).ToString();
			this.altLabelText.text = distanceLabel + "m";
		}
		else if (distance < 600000.0)
		{
			this.altValueText.text = (distance / 40000.0).ToString("0.00");
			this.altLabelText.text = distanceLabel + "AU";
		}
		else
		{
			this.altValueText.text = (distance / 2400000.0).ToString("0.00");
			this.altLabelText.text = distanceLabel + "光年".Translate();
		}
		// Example: sailSpeed 1000 gives 0.5^0.6 ≈ 0.66; the bar fills at 2000 and above.
		double speedFill = Math.Pow(sailSpeed / 2000.0, 0.6);
		if (speedFill < 0.0)
		{
			speedFill = 0.0;
		}
		else if (speedFill > 1.0)
		{
			speedFill = 1.0;
		}
		// Both branches give 0.7 at 1000. Above that, each factor of ten adds 0.1, so the bar is
		// full at 1,000,000.
		double altFill = (distance < 1000.0) ? (Math.Pow(distance / 1000.0, 0.6) * 0.7) : (Math.Log10(distance / 1000.0) * 0.1 + 0.7);
		if (altFill < 0.0)
		{
			altFill = 0.0;
		}
		else if (altFill > 1.0)
		{
			altFill = 1.0;
		}
		this.speedBar.fillAmount = (float)speedFill;
		this.altBar.fillAmount = (float)altFill;
		float warpFill = Mathf.Clamp01(this.player.warpState);
		// The exponent 0.55 makes the bars rise quickly early in warpState; the three warp bars
		// always show the same value.
		warpFill = Mathf.Pow(warpFill, 0.55f);
		this.warpBar1.fillAmount = warpFill;
		this.warpBar2.fillAmount = warpFill;
		this.warpBar3.fillAmount = warpFill;
		if (localStar != null)
		{
			VectorLF3 starOffset = localStar.uPosition - this.player.uPosition;
			// The direction is expressed in the player's rotation frame, so the compass turns with
			// the player.
			Vector3 starDirection = Maths.QInvRotateLF(this.player.uRotation, starOffset);
			double starDistance = starOffset.magnitude;
			double starRadius = (double)(localStar.viewRadius + 150f);
			double starThresh;
			if (starDistance > starRadius)
			{
				// Outside the radius the threshold is 1 - (r/d)^2, which tends toward 1 as the
				// star recedes. Example: d = 2r gives 0.75.
				double starSq = starDistance * starDistance - starRadius * starRadius;
				starThresh = starSq / (starDistance * starDistance);
			}
			else
			{
				// Inside the radius the value goes negative in proportion to how deep the player
				// is.
				starThresh = (starDistance - starRadius) * 0.0020000000949949026;
			}
			if (starThresh > 0.999)
			{
				starThresh = 0.999;
			}
			this.campass1.material.SetVector("_Direction0", starDirection);
			this.campass2.material.SetVector("_Direction0", starDirection);
			this.campass1.material.SetFloat("_DotThresh0", (float)starThresh);
			this.campass2.material.SetFloat("_DotThresh0", (float)starThresh);
		}
		else
		{
			this.campass1.material.SetVector("_Direction0", Vector4.zero);
			this.campass2.material.SetVector("_Direction0", Vector4.zero);
			this.campass1.material.SetFloat("_DotThresh0", 1f);
			this.campass2.material.SetFloat("_DotThresh0", 1f);
		}
		// Planet k maps to shader slot k+1; planets past the sixth are computed but never written.
		for (int k = 0; k < ((localStar != null) ? localStar.planetCount : 0); k++)
		{
			PlanetData planetData = localStar.planets[k];
			VectorLF3 planetOffset = planetData.uPosition - this.player.uPosition;
			Vector3 planetDirection = Maths.QInvRotateLF(this.player.uRotation, planetOffset);
			double planetDistance = planetOffset.magnitude;
			double planetRadius = planetData.realRadius + 100f;
			double planetThresh;
			if (planetDistance > planetRadius)
			{
				double planetSq = planetDistance * planetDistance - planetRadius * planetRadius;
				planetThresh = planetSq / (planetDistance * planetDistance);
			}
			else
			{
				planetThresh = (planetDistance - planetRadius) * 0.004999999888241291;
			}
			if (planetThresh > 0.999)
			{
				planetThresh = 0.999;
			}
			if (k == 0)
			{
				this.campass1.material.SetVector("_Direction1", planetDirection);
				this.campass2.material.SetVector("_Direction1", planetDirection);
				this.campass1.material.SetFloat("_DotThresh1", (float)planetThresh);
				this.campass2.material.SetFloat("_DotThresh1", (float)planetThresh);
			}
			if (k == 1)
			{
				this.campass1.material.SetVector("_Direction2", planetDirection);
				this.campass2.material.SetVector("_Direction2", planetDirection);
				this.campass1.material.SetFloat("_DotThresh2", (float)planetThresh);
				this.campass2.material.SetFloat("_DotThresh2", (float)planetThresh);
			}
			if (k == 2)
			{
				this.campass1.material.SetVector("_Direction3", planetDirection);
				this.campass2.material.SetVector("_Direction3", planetDirection);
				this.campass1.material.SetFloat("_DotThresh3", (float)planetThresh);
				this.campass2.material.SetFloat("_DotThresh3", (float)planetThresh);
			}
			if (k == 3)
			{
				this.campass1.material.SetVector("_Direction4", planetDirection);
				this.campass2.material.SetVector("_Direction4", planetDirection);
				this.campass1.material.SetFloat("_DotThresh4", (float)planetThresh);
				this.campass2.material.SetFloat("_DotThresh4", (float)planetThresh);
			}
			if (k == 4)
			{
				this.campass1.material.SetVector("_Direction5", planetDirection);
				this.campass2.material.SetVector("_Direction5", planetDirection);
				this.campass1.material.SetFloat("_DotThresh5", (float)planetThresh);
				this.campass2.material.SetFloat("_DotThresh5", (float)planetThresh);
			}
			if (k == 5)
			{
				this.campass1.material.SetVector("_Direction6", planetDirection);
				this.campass2.material.SetVector("_Direction6", planetDirection);
				this.campass1.material.SetFloat("_DotThresh6", (float)planetThresh);
				this.campass2.material.SetFloat("_DotThresh6", (float)planetThresh);
			}
		}
		// Clears each planet slot that has no planet, with a zero direction and threshold 1. With
		// no local star, this clears all six slots.
		for (int l = (localStar != null) ? localStar.planetCount : 0; l < 6; l++)
		{
			if (l == 0)
			{
				this.campass1.material.SetVector("_Direction1", Vector4.zero);
				this.campass2.material.SetVector("_Direction1", Vector4.zero);
				this.campass1.material.SetFloat("_DotThresh1", 1f);
				this.campass2.material.SetFloat("_DotThresh1", 1f);
			}
			if (l == 1)
			{
				this.campass1.material.SetVector("_Direction2", Vector4.zero);
				this.campass2.material.SetVector("_Direction2", Vector4.zero);
				this.campass1.material.SetFloat("_DotThresh2", 1f);
				this.campass2.material.SetFloat("_DotThresh2", 1f);
			}
			if (l == 2)
			{
				this.campass1.material.SetVector("_Direction3", Vector4.zero);
				this.campass2.material.SetVector("_Direction3", Vector4.zero);
				this.campass1.material.SetFloat("_DotThresh3", 1f);
				this.campass2.material.SetFloat("_DotThresh3", 1f);
			}
			if (l == 3)
			{
				this.campass1.material.SetVector("_Direction4", Vector4.zero);
				this.campass2.material.SetVector("_Direction4", Vector4.zero);
				this.campass1.material.SetFloat("_DotThresh4", 1f);
				this.campass2.material.SetFloat("_DotThresh4", 1f);
			}
			if (l == 4)
			{
				this.campass1.material.SetVector("_Direction5", Vector4.zero);
				this.campass2.material.SetVector("_Direction5", Vector4.zero);
				this.campass1.material.SetFloat("_DotThresh5", 1f);
				this.campass2.material.SetFloat("_DotThresh5", 1f);
			}
			if (l == 5)
			{
				this.campass1.material.SetVector("_Direction6", Vector4.zero);
				this.campass2.material.SetVector("_Direction6", Vector4.zero);
				this.campass1.material.SetFloat("_DotThresh6", 1f);
				this.campass2.material.SetFloat("_DotThresh6", 1f);
			}
		}
	}

	[SerializeField]
	private Image speedBar;

	[SerializeField]
	private Image altBar;

	[SerializeField]
	private Image warpBar1;

	[SerializeField]
	private Image warpBar2;

	[SerializeField]
	private Image warpBar3;

	/// <summary>
	/// Both compass images receive identical values on every update.
	/// </summary>
	[SerializeField]
	private Image campass1;

	[SerializeField]
	private Image campass2;

	[SerializeField]
	private Text speedValueText;

	[SerializeField]
	private Text altValueText;

	[SerializeField]
	private Text speedLabelText;

	[SerializeField]
	private Text altLabelText;

	private GameData gameData;

	private Player player;

	/// <summary>
	/// Seconds that some target has stayed ahead of the velocity; the target distance shows only
	/// after it exceeds 2.
	/// </summary>
	private float targetTime;
}
