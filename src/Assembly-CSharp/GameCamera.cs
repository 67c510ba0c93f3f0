using System;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
	private void Awake()
	{
		GameCamera.instance = this;
		GameCamera.main = base.GetComponent<Camera>();
		if (GameCamera.main == null)
		{
			GameCamera.main = Camera.main;
		}
		if (this.sailPoser == null)
		{
			this.sailPoser = new SailPoser();
		}
		if (this.gameBlender == null)
		{
			this.gameBlender = new CameraPoseBlender();
		}
	}

	private void OnDestroy()
	{
		if (GameCamera.instance == this)
		{
			GameCamera.instance = null;
			GameCamera.main = null;
		}
	}

	public void SetReady()
	{
		GameCamera.sceneIndex = (DSPGame.IsMenuDemo ? 0 : 1);
		this.sailPoser.Init();
		this.ResetAll3rdPersonCameraPoses();
		this.ready = true;
	}

	public void ResetAll3rdPersonCameraPoses()
	{
		this.generalYaw = 0f;
		this.generalPitch = 20f;
		this.generalDist = 12f;
		this.generalYawWanted = this.generalYaw;
		this.generalPitchWanted = this.generalPitch;
		this.generalDistWanted = this.generalDist;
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
		if (GameMain.data != null)
		{
			this.sailPoser.relPos = GameMain.data.relativePos;
			this.sailPoser.relRot = GameMain.data.relativeRot;
		}
	}

	private void LateUpdate()
	{
		this.FrameLogic();
	}

	public void FrameLogic()
	{
		Player mainPlayer = GameMain.mainPlayer;
		if (!this.ready || GameCamera.main == null || mainPlayer == null)
		{
			return;
		}
		CameraPose cameraPose;
		if (mainPlayer.movementState >= EMovementState.Sail)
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
			float num = 0f;
			float num2 = 0f;
			if (!VFInput.inFullscreenGUI && VFInput.cameraRTSRotateButton.pressing)
			{
				num = VFInput.mouseMoveAxis.x * 5f * GameCamera.camRotSensX;
				num2 = VFInput.mouseMoveAxis.y * 5f * GameCamera.camRotSensY;
			}
			if (!VFInput.inFullscreenGUI)
			{
				this.generalDistWanted *= 1f - VFInput.mouseWheel * 0.1f * GameCamera.camZoomSens;
			}
			this.generalYawWanted = Mathf.Repeat(this.generalYawWanted + num, 360f);
			this.generalPitchWanted = Mathf.Clamp(this.generalPitchWanted + num2, -10f, 89f);
			this.generalDistWanted = Mathf.Clamp(this.generalDistWanted, 4f, 80f);
			this.generalYaw = Mathf.LerpAngle(this.generalYaw, this.generalYawWanted, 0.2f);
			this.generalPitch = Mathf.Lerp(this.generalPitch, this.generalPitchWanted, 0.2f);
			this.generalDist = Mathf.Lerp(this.generalDist, this.generalDistWanted, 0.2f);
			Vector3 position = mainPlayer.position;
			Vector3 vector = (position.sqrMagnitude > 0.0001f) ? position.normalized : Vector3.up;
			Quaternion quaternion = Maths.SphericalRotation(position, this.generalYaw) * Quaternion.Euler(this.generalPitch, 0f, 0f);
			Vector3 vector2 = position + vector * 1.5f;
			cameraPose = new CameraPose(vector2 - quaternion * Vector3.forward * this.generalDist, quaternion, 55f, 0.2f, 4000f);
			this.gameBlender.index = 3;
		}
		cameraPose.ApplyTo(GameCamera.main);
	}

	public static void CaptureSaveScreenShot()
	{
		if (GameCamera.main == null || GameMain.data == null)
		{
			return;
		}
		RenderTexture renderTexture = new RenderTexture(GameCamera.captureWidth, GameCamera.captureHeight, 24);
		RenderTexture targetTexture = GameCamera.main.targetTexture;
		GameCamera.main.targetTexture = renderTexture;
		GameCamera.main.Render();
		GameCamera.main.targetTexture = targetTexture;
		RenderTexture active = RenderTexture.active;
		RenderTexture.active = renderTexture;
		Texture2D texture2D = new Texture2D(GameCamera.captureWidth, GameCamera.captureHeight, TextureFormat.RGB24, false);
		texture2D.ReadPixels(new Rect(0f, 0f, (float)GameCamera.captureWidth, (float)GameCamera.captureHeight), 0, 0);
		texture2D.Apply();
		RenderTexture.active = active;
		GameMain.data.screenShot = texture2D.EncodeToPNG();
		UnityEngine.Object.Destroy(texture2D);
		UnityEngine.Object.Destroy(renderTexture);
	}

	public static GameCamera instance;

	public static Camera main;

	public static int sceneIndex;

	public static float camRotSensX = 1f;

	public static float camRotSensY = 1f;

	public static float camZoomSens = 1f;

	public static int captureWidth = 400;

	public static int captureHeight = 225;

	public SailPoser sailPoser;

	public CameraPoseBlender gameBlender;

	public Transform buildTarget;

	public Transform globeTarget;

	public Transform rtsTarget;

	public PlanetPoser planetPoser;

	public RTSPoser rtsPoser;

	public RTSPoser buildPoser;

	[NonSerialized]
	public bool planetMode;

	[NonSerialized]
	public bool ready;

	[NonSerialized]
	public float generalYaw;

	[NonSerialized]
	public float generalPitch;

	[NonSerialized]
	public float generalDist;

	[NonSerialized]
	public float generalYawWanted;

	[NonSerialized]
	public float generalPitchWanted;

	[NonSerialized]
	public float generalDistWanted;
}
