/*
 * Drives the starmap camera, which orbits an origin at distance dist. While the starmap is nearly
 * fully open, Update turns mouse rotate, pan and wheel input into a wanted rotation on uiStarmap
 * and a wanted distance, then eases dist and fov toward their wanted values. LateUpdate then
 * places tarCam from that state and shifts the background star layers after it. OnEnable seeds
 * everything from the main game camera through SyncToStarmap. The SetViewTarget overloads store a
 * new target in uiStarmap and pick a clamped distance. Distances here are universe lengths times
 * 0.00025, so dist 1 means 4000 universe units.
 */
using System;
using UnityEngine;
using System;

public class StarmapCamera : MonoBehaviour
{
	public UIStarmap uiStarmap;

	public Camera tarCam;

	public Camera main;

	public double dist;

	public double distWanted;

	public Transform bgStarNear;

	public Transform bgStarFar;

	/// <summary>
	/// Eases from 0 up to 1 at 0.3 per second in CameraControl and scales both tweens. Sync resets
	/// it to 0, so after opening the camera starts slow and reaches full tween speed after about
	/// 3.3 seconds.
	/// </summary>
	public float dampRatio = 0f;

	public float fovWantedSet = 60f;

	public float fov = 60f;

	public float fovWanted = 60f;

	public float mouseRotateXSens = 1f;

	public float mouseRotateYSens = 0.5f;

	public float mouseRotateZSens = 0.7f;

	/// <summary>
	/// Roll target in degrees; DoLockNorthOnce snaps the wanted roll to it or to its opposite.
	/// </summary>
	private float rollAngleWanted;

	/// <summary>
	/// Cached in OnEnable; while it is active, mouse rotate and pan input are ignored.
	/// </summary>
	private UIGridSplit tmp_grid_split;

	/// <summary>
	/// Copies the main camera's view: the focus transform depends on the blender mode, and the
	/// starmap target is set that far ahead along the main camera's forward with the same rotation,
	/// applied immediately.
	/// </summary>
	public void SyncToStarmap()
	{
		GameCamera gameCamera = GameCamera.instance;
		Transform transform = null;
		// Modes 1 and 2 use the build and globe targets; mode 3 and every other index fall back to
		// the RTS target.
		if (gameCamera.gameBlender.index == 1)
		{
			transform = gameCamera.buildTarget.transform;
		}
		else if (gameCamera.gameBlender.index == 2)
		{
			transform = gameCamera.globeTarget.transform;
		}
		else if (gameCamera.gameBlender.index == 3)
		{
			transform = gameCamera.rtsTarget.transform;
		}
		else
		{
			transform = gameCamera.rtsTarget.transform;
		}
		float distance = Vector3.Distance(main.transform.position, transform.position);
		// Passed as the maximum distance; for example, 800 units away gives 0.2. Below 400 units
		// it falls under the 0.1 minimum, and SetViewTarget raises it to 0.1.
		double minDist = (double)distance * 0.00025;
		Vector3 vector = main.transform.position + main.transform.forward * distance;
		SetViewTarget(GameMain.localPlanet, null, GameMain.mainPlayer, (VectorLF3)vector, main.transform.rotation, 0.1, minDist, lockRot: true, immediate: true);
		if (distWanted < 0.2)
		{
			distWanted = 0.2;
		}
		fovWanted = fovWantedSet;
		// Both fov and its target end equal to the main camera's field of view capped at 60, so no
		// fov easing happens after a sync.
		fov = (fovWanted = Mathf.Min(60f, main.fieldOfView));
		dampRatio = 0f;
	}

	public void SyncBackToMain()
	{
	}

	/// <summary>
	/// Takes an explicit rotation. The distance is measured from the current camera point, which
	/// lies dist/0.00025 behind the current universe target along its rotation, to the new wanted
	/// universe target, scaled back by 0.00025 and clamped to [minDist, maxDist]. Example: dist 0.5
	/// puts the camera 2000 units back; a target 4000 units from it gives 1.0, which with limits
	/// 0.1 and 0.2 becomes 0.2.
	/// </summary>
	public void SetViewTarget(PlanetData planet, StarData star, Player player, VectorLF3 lpos, Quaternion lrot, double minDist, double maxDist, bool lockRot, bool immediate)
	{
		// A planet target takes precedence, so the player is cleared.
		if (planet != null)
		{
			player = null;
		}
		// Read before the target fields are reassigned, so the camera point is computed from the
		// old view.
		VectorLF3 viewTargetUPos = uiStarmap.viewTargetUPos;
		Quaternion viewTargetURot = uiStarmap.viewTargetURot;
		uiStarmap.viewPlanet = planet;
		uiStarmap.viewStar = star;
		uiStarmap.viewPlayer = player;
		uiStarmap.lockRotation = lockRot;
		uiStarmap.viewTargetLPosWanted = lpos;
		uiStarmap.viewTargetLRotWanted = lrot;
		VectorLF3 vector = viewTargetUPos + Maths.QRotateLF(viewTargetURot, new VectorLF3(0.0, 0.0, (0.0 - dist) / 0.00025));
		double num = (vector - uiStarmap.viewTargetUPosWanted).magnitude * 0.00025;
		// If the limits cross, both become minDist and the result is always minDist.
		if (maxDist < minDist)
		{
			maxDist = minDist;
		}
		if (num > maxDist)
		{
			distWanted = maxDist;
		}
		else if (num < minDist)
		{
			distWanted = minDist;
		}
		else
		{
			distWanted = num;
		}
		if (immediate)
		{
			// Immediate mode copies the wanted pose to the current one and snaps dist, so no
			// easing takes place.
			uiStarmap.viewTargetLPos = uiStarmap.viewTargetLPosWanted;
			uiStarmap.viewTargetLRot = uiStarmap.viewTargetLRotWanted;
			dist = distWanted;
		}
		else
		{
			// Writes back the universe position and rotation read at entry, after the target
			// fields were reassigned; only the wanted values carry the new target here.
			uiStarmap.viewTargetUPos = viewTargetUPos;
			uiStarmap.viewTargetURot = viewTargetURot;
		}
		rollAngleWanted = uiStarmap.viewTargetURotWanted.eulerAngles.z;
	}

	/// <summary>
	/// Like the other overload, but no rotation is given. The wanted rotation is instead made to
	/// look from the current camera point toward the new wanted target, keeping tarCam's up vector.
	/// rollAngleWanted is left unchanged.
	/// </summary>
	public void SetViewTarget(PlanetData planet, StarData star, Player player, VectorLF3 lpos, double minDist, double maxDist, bool lockRot, bool immediate)
	{
		if (planet != null)
		{
			player = null;
		}
		VectorLF3 viewTargetUPos = uiStarmap.viewTargetUPos;
		Quaternion viewTargetURot = uiStarmap.viewTargetURot;
		// Computed before any target field changes, so it is the camera point of the old view.
		VectorLF3 vector = viewTargetUPos + Maths.QRotateLF(viewTargetURot, new VectorLF3(0.0, 0.0, (0.0 - dist) / 0.00025));
		uiStarmap.viewPlanet = planet;
		uiStarmap.viewStar = star;
		uiStarmap.viewPlayer = player;
		uiStarmap.lockRotation = lockRot;
		uiStarmap.viewTargetLPosWanted = lpos;
		VectorLF3 rhs = uiStarmap.viewTargetUPosWanted;
		Quaternion viewTargetURotWanted = Quaternion.LookRotation((Vector3)(rhs - vector), tarCam.transform.up);
		uiStarmap.viewTargetURotWanted = viewTargetURotWanted;
		double num = (vector - uiStarmap.viewTargetUPosWanted).magnitude * 0.00025;
		if (maxDist < minDist)
		{
			maxDist = minDist;
		}
		if (num > maxDist)
		{
			distWanted = maxDist;
		}
		else if (num < minDist)
		{
			distWanted = minDist;
		}
		else
		{
			distWanted = num;
		}
		if (immediate)
		{
			uiStarmap.viewTargetLPos = uiStarmap.viewTargetLPosWanted;
			uiStarmap.viewTargetLRot = uiStarmap.viewTargetLRotWanted;
			dist = distWanted;
		}
		else
		{
			uiStarmap.viewTargetUPos = viewTargetUPos;
			uiStarmap.viewTargetURot = viewTargetURot;
		}
	}

	/// <summary>
	/// Only acts on an actual change, and writes back both universe rotations read before the
	/// toggle so the switch does not alter them.
	/// </summary>
	public void SetRotationLock(bool lockRot)
	{
		bool lockRotation = uiStarmap.lockRotation;
		if (lockRotation != lockRot)
		{
			Quaternion viewTargetURot = uiStarmap.viewTargetURot;
			Quaternion viewTargetURotWanted = uiStarmap.viewTargetURotWanted;
			uiStarmap.lockRotation = lockRot;
			uiStarmap.viewTargetURot = viewTargetURot;
			uiStarmap.viewTargetURotWanted = viewTargetURotWanted;
		}
	}

	/// <summary>
	/// Clears the planet, star and player targets and then writes back the universe pose read
	/// beforehand. The positions pass through Vector3 on the way, so they come back at single
	/// precision.
	/// </summary>
	public void DisablePositionLock()
	{
		if (uiStarmap.lockPosition)
		{
			Vector3 vector = (Vector3)uiStarmap.viewTargetUPos;
			Vector3 v = (Vector3)uiStarmap.viewTargetUPosWanted;
			Quaternion viewTargetURot = uiStarmap.viewTargetURot;
			Quaternion viewTargetURotWanted = uiStarmap.viewTargetURotWanted;
			uiStarmap.viewPlanet = null;
			uiStarmap.viewStar = null;
			uiStarmap.viewPlayer = null;
			uiStarmap.viewTargetUPos = (VectorLF3)vector;
			uiStarmap.viewTargetUPosWanted = (VectorLF3)v;
			uiStarmap.viewTargetURot = viewTargetURot;
			uiStarmap.viewTargetURotWanted = viewTargetURotWanted;
		}
	}

	/// <summary>
	/// Zeroes the roll of the wanted rotation and the roll target together.
	/// </summary>
	public void SetNorth()
	{
		Quaternion viewTargetURotWanted = uiStarmap.viewTargetURotWanted;
		Vector3 eulerAngles = viewTargetURotWanted.eulerAngles;
		eulerAngles.z = 0f;
		rollAngleWanted = 0f;
		Quaternion viewTargetURotWanted2 = (uiStarmap.viewTargetURotWanted = Quaternion.Euler(eulerAngles));
	}

	/// <summary>
	/// Snaps the wanted roll to whichever of rollAngleWanted and its opposite is nearer. Example:
	/// with roll 170 and target 0, DeltaAngle is -170; since its magnitude exceeds 90, the roll
	/// becomes 180.
	/// </summary>
	public void DoLockNorthOnce()
	{
		Quaternion viewTargetURotWanted = uiStarmap.viewTargetURotWanted;
		Vector3 eulerAngles = viewTargetURotWanted.eulerAngles;
		float num = Mathf.DeltaAngle(eulerAngles.z, rollAngleWanted);
		if (Mathf.Abs(num) <= 90f)
		{
			eulerAngles.z = rollAngleWanted;
		}
		else
		{
			eulerAngles.z = rollAngleWanted + 180f;
		}
		Quaternion viewTargetURotWanted2 = (uiStarmap.viewTargetURotWanted = Quaternion.Euler(eulerAngles));
	}

	private void OnEnable()
	{
		SyncToStarmap();
		tmp_grid_split = UIRoot.instance.uiGame.gridSplit;
	}

	private void Update()
	{
		if (uiStarmap.isNearlyFullOpened)
		{
			CameraControl();
		}
	}

	/// <summary>
	/// Runs after Update's tweens so the pose uses this frame's values. The near and far background
	/// layers move 93% and 96% as far as the camera.
	/// </summary>
	private void LateUpdate()
	{
		RefreshCameraPose();
		bgStarNear.localPosition = base.transform.localPosition * 0.93f;
		bgStarFar.localPosition = base.transform.localPosition * 0.96f;
	}

	/// <summary>
	/// Draws the Dyson sphere of the viewed star system, looked up by that system's index, only
	/// when spheres are set to render in the starmap.
	/// </summary>
	private void OnPostRender()
	{
		if (!(uiStarmap.viewStarSystem != null))
		{
			return;
		}
		DysonSphere dysonSphere = GameMain.data.dysonSpheres[uiStarmap.viewStarSystem.index];
		if (dysonSphere != null && DysonSphere.renderPlace == ERenderPlace.Starmap)
		{
			dysonSphere.DrawPost();
		}
	}

	/// <summary>
	/// num is yaw, num2 pitch and num3 roll, each in degrees from this frame's mouse movement.
	/// </summary>
	private void CameraControl()
	{
		dampRatio += Time.deltaTime * 0.3f;
		if (dampRatio > 1f)
		{
			dampRatio = 1f;
		}
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		if (!tmp_grid_split.active)
		{
			if (VFInput.cameraRTSRotateButton.pressing)
			{
				num += VFInput.mouseMoveAxis.x * 5f * mouseRotateXSens * GameCamera.camRotSensX;
				num2 += VFInput.mouseMoveAxis.y * 5f * mouseRotateYSens * GameCamera.camRotSensY;
			}
			if (VFInput.cameraRTSPanButton.pressing)
			{
				num3 += VFInput.mouseMoveAxis.x * -5f * mouseRotateZSens * GameCamera.camRotSensX;
			}
		}
		Quaternion viewTargetURotWanted = uiStarmap.viewTargetURotWanted;
		float z = viewTargetURotWanted.eulerAngles.z;
		// North lock only takes hold while the wanted roll is within 45 degrees of upright.
		if (uiStarmap.lockNorth && Mathf.Abs(Mathf.DeltaAngle(0f, z)) < 45f)
		{
			Quaternion viewTargetURotWanted2 = uiStarmap.viewTargetURotWanted;
			Vector3 vector = viewTargetURotWanted2 * Vector3.up;
			Vector3 vector2 = viewTargetURotWanted2 * Vector3.left;
			Vector3 vector3 = viewTargetURotWanted2 * Vector3.forward;
			// Yaw uses world up and pitch uses the view's left axis flattened to horizontal. The
			// product is pre-multiplied, so turns happen in the world frame and the horizon stays
			// level.
			vector = Vector3.up;
			vector2.y = 0f;
			vector2.Normalize();
			Quaternion quaternion = Quaternion.AngleAxis(num, vector);
			Quaternion quaternion2 = Quaternion.AngleAxis(num2, vector2);
			Quaternion quaternion3 = Quaternion.AngleAxis(num3, vector3);
			if (num != 0f || num2 != 0f || num3 != 0f)
			{
				Quaternion viewTargetURotWanted3 = uiStarmap.viewTargetURotWanted = quaternion3 * quaternion * quaternion2 * uiStarmap.viewTargetURotWanted;
				uiStarmap.viewTargetLRotWanted.Normalize();
				Vector3 eulerAngles = viewTargetURotWanted3.eulerAngles;
				rollAngleWanted = eulerAngles.z;
			}
			else
			{
				// With no input this frame, the roll is pulled back to its target.
				DoLockNorthOnce();
			}
		}
		else
		{
			// Free mode post-multiplies onto the local wanted rotation, so each turn happens about
			// the camera's own axes.
			Quaternion quaternion4 = Quaternion.AngleAxis(num, Vector3.up);
			Quaternion quaternion5 = Quaternion.AngleAxis(num2, Vector3.left);
			Quaternion quaternion6 = Quaternion.AngleAxis(num3, Vector3.forward);
			uiStarmap.viewTargetLRotWanted = uiStarmap.viewTargetLRotWanted * quaternion6 * quaternion5 * quaternion4;
			uiStarmap.viewTargetLRotWanted.Normalize();
			Quaternion viewTargetURotWanted4 = uiStarmap.viewTargetURotWanted;
			rollAngleWanted = viewTargetURotWanted4.eulerAngles.z;
		}
		float mouseWheel = VFInput.mouseWheel * GameCamera.camZoomSens;
		if (Mathf.Abs(mouseWheel) > 0f)
		{
			// Step toward distWanted * 7^(-wheel), with a minimum size of 0.03 outward and 0.01
			// inward. Example: distWanted 1 with wheel 0.1 gives 0.823, a step of -0.177. At 0.05
			// with wheel -0.1 the raw step is 0.0107, raised to 0.03.
			double num4 = Math.Pow(7.0, 0.0 - mouseWheel) * distWanted - distWanted;
			if (num4 > 0.0 && num4 < 0.029999999329447746)
			{
				num4 = 0.029999999329447746;
			}
			else if (num4 < 0.0 && num4 > -0.009999999776482582)
			{
				num4 = -0.009999999776482582;
			}
			distWanted += num4;
		}
		// The wanted distance is kept within [0.0375, 45000] whether or not the wheel moved.
		if (distWanted < 0.0375)
		{
			distWanted = 0.0375;
		}
		else if (distWanted > 45000.0)
		{
			distWanted = 45000.0;
		}
		// Distance eases 1.15 times as fast as fov.
		dist = Lerp.Tween(dist, distWanted, uiStarmap.viewDamp * dampRatio * 1.15f);
		fov = Lerp.TweenAngle(fov, fovWanted, uiStarmap.viewDamp * dampRatio);
	}

	public void RefreshCameraPose()
	{
		tarCam.fieldOfView = fov;
		tarCam.transform.rotation = uiStarmap.viewTargetURot;
		// Puts the camera dist behind the origin along its forward, so the origin sits at the view
		// centre; the product is formed in double before the cast.
		tarCam.transform.position = (Vector3)((VectorLF3)tarCam.transform.forward * (0.0 - dist));
	}
}
