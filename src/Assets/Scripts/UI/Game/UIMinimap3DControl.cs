/*
 * Renders a small 3D view of the current planet into a 360×360 render texture exposed through
 * renderTexture. Each late update sets the scale, globe material, player dot and camera pose, and
 * the camera renders only while the panel is open. DetermineRatio must run before DeterminePlayer,
 * which multiplies by scaleRatio.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class UIMinimap3DControl : ManualBehaviour
{
	public Camera cam;

	private RenderTexture rtex;

	public RenderTexture renderTexture => rtex;

	public MeshRenderer globeBodyRenderer;

	public Renderer playerDot;

	public float scaleRatio = 0.0025f;

	protected override void _OnCreate()
	{
		rtex = new RenderTexture(360, 360, 24, RenderTextureFormat.ARGBHalf);
		rtex.filterMode = FilterMode.Bilinear;
		cam.targetTexture = rtex;
	}

	protected override void _OnDestroy()
	{
		rtex.Release();
		Object.Destroy(rtex);
		rtex = null;
	}

	protected override void _OnOpen()
	{
		cam.enabled = true;
	}

	protected override void _OnClose()
	{
		cam.enabled = false;
	}

	protected override void _OnLateUpdate()
	{
		DetermineRatio();
		DetermineGlobeMaterial();
		DeterminePlayer();
		DetermineCamera();
	}

	private void DetermineRatio()
	{
		scaleRatio = 0.0025f;
		if (GameMain.localPlanet != null)
		{
			// Maps the planet radius to 0.5 units, e.g. a radius of 200 gives 0.0025, the same as
			// the fallback value.
			scaleRatio = 0.5f / GameMain.localPlanet.realRadius;
		}
	}

	private void DetermineGlobeMaterial()
	{
		globeBodyRenderer.sharedMaterial = ((GameMain.localPlanet == null) ? null : GameMain.localPlanet.minimapMaterial);
	}

	private void DetermineCamera()
	{
		if (GameMain.isRunning)
		{
			var transform = GameCamera.main.transform;
			Vector3 localPosition = transform.localPosition;
			Vector3 ta = -transform.forward * localPosition.magnitude;
			// Moves 80% of the way from the point behind the game camera toward its position, then
			// fixes the distance at 2. The minimap camera therefore sits at a constant range and
			// looks back toward the origin.
			Vector3 ta2 = Vector3.Slerp(ta, localPosition, 0.8f).normalized * 2f;
			Quaternion quaternion = Quaternion.LookRotation(-ta2.normalized, (transform.up + transform.forward).normalized);
			cam.transform.localPosition = ta2;
			cam.transform.localRotation = quaternion;
		}
	}

	private void DeterminePlayer()
	{
		if (GameMain.mainPlayer != null)
		{
			playerDot.transform.localPosition = GameMain.mainPlayer.position * scaleRatio;
		}
		else
		{
			playerDot.transform.localPosition = Vector3.zero;
		}
	}
}
