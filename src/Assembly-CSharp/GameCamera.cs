/*
 * A MonoBehaviour that registers itself and its camera in static fields on Awake, then moves that
 * camera from LateUpdate once SetReady has run. FrameLogic picks one of three chains. Sailing
 * states or sailOverride use the sail poser, and planetMode uses the planet poser. Otherwise the
 * chain runs follow poser, then build or RTS poser, then collision poser, then shake poser, each
 * seeded from the one before. The resulting pose is applied to the camera, and gameBlender.index
 * records which chain ran. CaptureSaveScreenShot renders the same camera into a small PNG stored
 * on the game data.
 */
using System;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
	private void Awake()
	{
		GameCamera.instance = this;
		// The camera on this object or a child is preferred; Camera.main is the fallback.
		GameCamera.main = base.GetComponentInChildren<Camera>();
		if (GameCamera.main == null)
		{
			GameCamera.main = Camera.main;
		}
		if (this.gameBlender == null)
		{
			this.gameBlender = new CameraPoseBlender();
		}
	}

	private void OnDestroy()
	{
		// Only the registered instance clears the statics, so destroying an older copy leaves the
		// live registration in place.
		if (GameCamera.instance == this)
		{
			GameCamera.instance = null;
			GameCamera.main = null;
		}
	}

	private void LateUpdate()
	{
		this.FrameLogic();
	}

	public void SetReady()
	{
		// 0 in the menu demo, 1 otherwise.
		GameCamera.sceneIndex = (DSPGame.IsMenuDemo ? 0 : 1);
		this.sailPoser.Init();
		this.ResetAll3rdPersonCameraPoses();
		// Set last; FrameLogic returns at once until this is true.
		this.ready = true;
	}

	public void ResetAll3rdPersonCameraPoses()
	{
		this.thirdPersonPoser.ResetVars();
		this.rtsPoser.Init();
		this.buildPoser.Init();
		Player mainPlayer = GameMain.mainPlayer;
		if (mainPlayer != null && mainPlayer.cameraTarget != null)
		{
			this.followPoser.transform.position = mainPlayer.cameraTarget.position;
			this.followPoser.transform.rotation = mainPlayer.cameraTarget.rotation;
		}
	}

	public void SyncForSailMode()
	{
		this.SyncSailPoser();
		this.sailPoser.Sync();
	}

	private void SyncSailPoser()
	{
		this.sailPoser.player = GameMain.mainPlayer;
		this.sailPoser.localPlanet = GameMain.localPlanet;
		// Reads GameMain.mainPlayer without a null check; FrameLogic checks the player before
		// calling this.
		this.sailPoser.targetUPos = GameMain.mainPlayer.uPosition;
		if (GameMain.data != null)
		{
			this.sailPoser.relPos = GameMain.data.relativePos;
			this.sailPoser.relRot = GameMain.data.relativeRot;
		}
	}

	private static CameraPose PoseOf(CameraPoser poser)
	{
		return new CameraPose(poser.transform.position, poser.transform.rotation, poser.fov, poser.near, poser.far);
	}

	// runs the posers of the current mode, each from the one before it, and places the main camera at the last one's pose
	public void FrameLogic()
	{
		Player mainPlayer = GameMain.mainPlayer;
		if (!this.ready || GameCamera.main == null || mainPlayer == null)
		{
			return;
		}
		CameraPose cameraPose;
		// Sailing states, Sail and above, take precedence over planetMode.
		if (mainPlayer.movementState >= EMovementState.Sail || this.sailOverride)
		{
			this.SyncSailPoser();
			this.sailPoser.Calculate();
			cameraPose = this.sailPoser.cameraPose;
			this.gameBlender.index = 4;
		}
		else if (this.planetMode)
		{
			this.planetPoser.Calculate();
			cameraPose = this.planetPoser.cameraPose;
			this.gameBlender.index = 2;
		}
		else
		{
			GameCamera.generalTarget = mainPlayer.cameraTarget;
			this.followPoser.follow = mainPlayer.cameraTarget;
			this.followPoser.Calculate();
			// The follow poser's pose is rebuilt from its transform's position and rotation, with
			// its own fov, near and far.
			this.followPoser.cameraPose = GameCamera.PoseOf(this.followPoser);
			// An overrideGameMode of 0 or more wins; otherwise build view gives mode 1 unless
			// PlayerController.operationWhenBuild is set, and everything else gives 0.
			int mode = (this.overrideGameMode >= 0) ? this.overrideGameMode : ((UIGame.viewMode == EViewMode.Build && !PlayerController.operationWhenBuild) ? 1 : 0);
			RTSPoser poser = (mode == 1) ? this.buildPoser : this.rtsPoser;
			((mode == 1) ? this.buildTarget : this.rtsTarget).position = this.followPoser.transform.position; // what the starmap opens around
			poser.Calculate();
			// Writing the pose into the poser's transform also moves the collision poser, which is
			// parented to that transform.
			poser.transform.position = poser.cameraPose.position;
			poser.transform.rotation = poser.cameraPose.rotation;
			if (this.collisionPoser.prevPoser != poser)
			{
				this.collisionPoser.prevPoser = poser; // the ground is kept below the poser of the mode
				this.collisionPoser.transform.SetParent(poser.transform, false);
			}
			// Off-planet the radius is 0; on a planet it is the ground height under the poser's
			// camera position plus 1.
			this.collisionPoser.clampRadius = (GameMain.localPlanet != null) ? (RaycastLogic.GroundHeight(GameMain.localPlanet, poser.cameraPose.position) + 1f) : 0f;
			this.collisionPoser.Calculate();
			// The shake poser starts from the collision poser's transform, so shake is applied
			// after the ground clamp.
			this.shakePoser.cameraPose = GameCamera.PoseOf(this.collisionPoser);
			this.shakePoser.Calculate();
			cameraPose = this.shakePoser.cameraPose;
			this.gameBlender.index = mode;
		}
		cameraPose.ApplyTo(GameCamera.main);
	}

	public static void CaptureSaveScreenShot()
	{
		if (GameCamera.main == null || GameMain.data == null)
		{
			return;
		}
		// The render texture has a 24-bit depth buffer, and its size comes from the static capture
		// fields, 400 by 225 unless changed.
		RenderTexture renderTexture = new RenderTexture(GameCamera.captureWidth, GameCamera.captureHeight, 24);
		RenderTexture targetTexture = GameCamera.main.targetTexture;
		GameCamera.main.targetTexture = renderTexture;
		GameCamera.main.Render();
		// The camera's own target is restored right after the single render, and
		// RenderTexture.active after ReadPixels, so normal drawing is unaffected.
		GameCamera.main.targetTexture = targetTexture;
		RenderTexture active = RenderTexture.active;
		RenderTexture.active = renderTexture;
		Texture2D texture2D = new Texture2D(GameCamera.captureWidth, GameCamera.captureHeight, TextureFormat.RGB24, false);
		texture2D.ReadPixels(new Rect(0f, 0f, (float)GameCamera.captureWidth, (float)GameCamera.captureHeight), 0, 0);
		texture2D.Apply();
		RenderTexture.active = active;
		// Replaces any earlier screenshot bytes; both temporary textures are destroyed afterwards.
		GameMain.data.screenShot = texture2D.EncodeToPNG();
		UnityEngine.Object.Destroy(texture2D);
		UnityEngine.Object.Destroy(renderTexture);
	}

	public static GameCamera instance;

	public static Camera main;

	public static Transform generalTarget;

	public static int sceneIndex;

	public static float camRotSensX = 1f;

	public static float camRotSensY = 1f;

	public static float camZoomSens = 1f;

	public static int captureWidth = 400;

	public static int captureHeight = 225;

	/// <summary>
	/// The three general values always come from the RTS poser, whichever mode is active.
	/// </summary>
	public float generalYaw
	{
		get
		{
			return this.rtsPoser.yaw;
		}
	}

	public float generalDist
	{
		get
		{
			return this.rtsPoser.dist;
		}
	}

	public float generalPitch
	{
		get
		{
			return this.rtsPoser.pitch;
		}
	}

	public SmoothFollowPoser followPoser;

	public ThirdPersonPoser thirdPersonPoser;

	public SphereCollisionPoser collisionPoser;

	public ShakeFXPoser shakePoser;

	public SailPoser sailPoser;

	public CameraPoseBlender gameBlender;

	public Transform buildTarget;

	public Transform globeTarget;

	[NonSerialized]
	public bool sailOverride;

	[NonSerialized]
	public int overrideGameMode = -1;

	public Transform rtsTarget;

	public PlanetPoser planetPoser;

	public RTSPoser rtsPoser;

	public RTSPoser buildPoser;

	[NonSerialized]
	public bool planetMode;

	[NonSerialized]
	public bool ready;
}
