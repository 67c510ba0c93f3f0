/*
 * Drives post-processing and a few global shader values each frame, based on which camera scene is
 * active. Start clones the assigned profile so that per-frame edits only touch a private copy, and
 * OnDestroy destroys that copy. Update picks the menu profile, the galaxy profile or the clone
 * from GameCamera.sceneIndex and GameMain.isRunning. While in play it tunes shadow distance, depth
 * of field, sun shafts, UI tint, the headlight position, warp effects, the planet colour LUT and
 * the bloom threshold on the clone. The static toggles carry user settings into this per-frame
 * work.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityStandardAssets.ImageEffects;

public class PostEffectController : MonoBehaviour
{
	private void Start()
	{
		// The copy keeps per-frame writes out of the shared profile asset.
		this.inst = UnityEngine.Object.Instantiate<PostProcessingProfile>(this.postProfile);
		this.postScript.profile = this.inst;
	}

	private void OnDestroy()
	{
		if (this.inst != null)
		{
			UnityEngine.Object.Destroy(this.inst);
		}
	}

	private void Update()
	{
		if (GameMain.instance != null && GameMain.instance.isMenuDemo)
		{
			Shader.SetGlobalInt("_Global_IsMenuDemo", 1);
		}
		else
		{
			Shader.SetGlobalInt("_Global_IsMenuDemo", 0);
		}
		// Scene 0 and scene 2 use fixed profiles. Otherwise the clone is used and edited only
		// while the game is running, and the profile is cleared when it is not.
		if (GameCamera.sceneIndex == 0)
		{
			Shader.SetGlobalFloat("_Global_Dimlight_Gain", 1f);
			this.postScript.profile = this.menuProfile;
			if (this.sunShaft != null)
			{
				this.sunShaft.enabled = (this.sunShaft.sunTransform != null);
			}
		}
		else if (GameCamera.sceneIndex == 2)
		{
			Shader.SetGlobalFloat("_Global_Dimlight_Gain", 0f);
			this.postScript.profile = this.galaxyProfile;
			if (this.sunShaft != null)
			{
				this.sunShaft.enabled = false;
			}
		}
		else if (GameMain.isRunning)
		{
			Shader.SetGlobalFloat("_Global_Dimlight_Gain", 0f);
			this.postScript.profile = this.inst;
			// The camera's local distance also drives the sun light's shadow bias further down.
			float num = GameCamera.main.transform.localPosition.magnitude;
			float num2 = 100f;
			// At 201 or closer the shadow distance stays 100. Beyond that it is
			// sqrt(d²−40000)·1.3+20, clamped to [140, maxShadowDistance]. For d=250:
			// sqrt(22500)=150, and 150·1.3+20=215.
			if (num > 201f)
			{
				num2 = Mathf.Sqrt(num * num - 40000f) * 1.3f + 20f;
				if (num2 > this.maxShadowDistance)
				{
					num2 = this.maxShadowDistance;
				}
				if (num2 < 140f)
				{
					num2 = 140f;
				}
			}
			QualitySettings.shadowDistance = num2;
			this.inst.antialiasing.enabled = PostEffectController.aaOn;
			this.inst.ambientOcclusion.enabled = PostEffectController.ssaoOn;
			this.inst.depthOfField.enabled = (!GameMain.isNull && PostEffectController.dofBlurStrength > 0.001f);
			// The settings value is edited locally and assigned back once the targets are blended
			// in.
			DepthOfFieldModel.Settings settings = this.inst.depthOfField.settings;
			if (GameMain.mainPlayer != null)
			{
				RaycastHit raycastHit;
				// The ray is cast from the camera, aimed slightly below forward and limited to
				// generalDist. A hit sets the focus distance, and a miss uses the full distance.
				if (Physics.Raycast(new Ray(base.transform.position, (base.transform.forward - 0.2f * base.transform.up).normalized), out raycastHit, this.cameraController.generalDist, 48913, QueryTriggerInteraction.Ignore))
				{
					this.focusDistance = raycastHit.distance;
				}
				else
				{
					this.focusDistance = this.cameraController.generalDist;
				}
				// For a focus of 20: aperture is max(0.1, 0.65−0.05)=0.6 and focal length is 50.
				// For 300: aperture floors at 0.1 and focal length is 220·0.4+50=138.
				this.focusDistance = Mathf.Clamp(this.focusDistance, 10f, 300f);
				this.aperture = Mathf.Max(0.1f, 13f / this.focusDistance - 0.05f);
				this.focalLength = Mathf.Clamp(this.focusDistance - 80f, 0f, 1000f) * 0.4f + 50f;
				// The pitch factor reaches its maximum of 1.28 once generalPitch is 20 or more.
				float num3 = 1f + Mathf.Clamp01(this.cameraController.generalPitch * 0.05f) * 0.28f;
				this.aperture *= num3;
			}
			else
			{
				this.focusDistance = 20f;
				this.aperture = 2f;
				this.focalLength = 50f;
			}
			// The aperture scales with screen height against 850 px, so 1700 px doubles it.
			this.aperture *= (float)Screen.height / 850f;
			// With dofBlurStrength 1, num4 is 1.2, so the aperture is scaled by 0.97 and the focal
			// length by 1.03.
			float num4 = PostEffectController.dofBlurStrength * 1.2f;
			this.aperture *= 1.15f - num4 * 0.15f;
			this.focalLength *= 0.85f + num4 * 0.15f;
			// Each frame moves 15% of the way toward the new targets, so the amount of smoothing
			// depends on frame rate.
			settings.focusDistance = Mathf.Lerp(settings.focusDistance, this.focusDistance, 0.15f);
			settings.aperture = Mathf.Lerp(settings.aperture, this.aperture, 0.15f);
			settings.focalLength = Mathf.Lerp(settings.focalLength, this.focalLength, 0.15f);
			this.inst.depthOfField.settings = settings;
			if (this.sunShaft != null)
			{
				// Black holes and a missing simulator leave sunTransform at its previous value.
				// The shafts are then enabled whenever a transform is set.
				if (GameMain.localStar != null && GameMain.universeSimulator != null && GameMain.localStar.type != EStarType.BlackHole)
				{
					StarSimulator starSimulator = GameMain.universeSimulator.LocalStarSimulator();
					if (starSimulator != null)
					{
						this.sunShaft.sunTransform = starSimulator.sunLight.transform;
						this.sunShaft.sunColor = GameMain.universeSimulator.sunshaftColor.Evaluate(starSimulator.sunColorParam);
						// Shadow bias is 0.03 up to a camera distance of 300 and rises to 0.53 at
						// 1000 and beyond.
						starSimulator.sunLight.shadowBias = Mathf.Clamp01((num - 300f) / 700f) * 0.5f + 0.03f;
					}
				}
				this.sunShaft.enabled = (this.sunShaft.sunTransform != null);
				// This is the player's height above the local planet surface, taken as 1000
				// without a player or planet. Intensity is 1.5 at 100 or lower and 0.25 at 300 or
				// higher.
				float num5 = (GameMain.mainPlayer == null) ? 1000f : ((GameMain.localPlanet == null) ? 1000f : (GameMain.mainPlayer.position.magnitude - GameMain.localPlanet.realRadius));
				this.sunShaft.sunShaftIntensity = 0.25f + Mathf.Clamp01((300f - num5) / 200f) * 1.25f;
			}
			if (VFInput.inFullscreenGUI)
			{
				if (UIRoot.instance.uiGame.techTree.active)
				{
					this.translucentSource.colorMask = this.uiTechTreeTint;
				}
				else
				{
					this.translucentSource.colorMask = this.uiFullscreenTint;
				}
			}
			else
			{
				this.translucentSource.colorMask = this.uiNormalTint;
			}
			Player mainPlayer = GameMain.mainPlayer;
			PlanetData localPlanet = GameMain.localPlanet;
			StarData localStar = GameMain.localStar;
			// A w of 1 passes the player position to shaders. A zero vector is sent when the
			// headlight is off, the player is missing, or the player is sailing or beyond.
			if (PostEffectController.headlight && localPlanet != null && mainPlayer != null && mainPlayer.controller != null && mainPlayer.movementState < EMovementState.Sail)
			{
				Vector3 position = mainPlayer.position;
				Shader.SetGlobalVector("_Global_PointLightPos", new Vector4(position.x, position.y, position.z, 1f));
			}
			else
			{
				Shader.SetGlobalVector("_Global_PointLightPos", Vector4.zero);
			}
			// Warp state drives chromatic aberration and vignette, and is zero in fullscreen GUI.
			// Vignette intensity only begins above 0.4.
			float num6 = 0f;
			if (!VFInput.inFullscreenGUI && mainPlayer != null)
			{
				num6 = GameMain.mainPlayer.warpState;
			}
			this.inst.chromaticAberration.enabled = (num6 > 0f);
			ChromaticAberrationModel.Settings settings2 = this.inst.chromaticAberration.settings;
			settings2.intensity = num6;
			this.inst.chromaticAberration.settings = settings2;
			this.inst.vignette.enabled = (num6 > 0f);
			VignetteModel.Settings settings3 = this.inst.vignette.settings;
			settings3.intensity = Mathf.Clamp01(num6 - 0.4f);
			this.inst.vignette.settings = settings3;
			BloomModel.Settings settings4 = this.inst.bloom.settings;
			BloomModel.BloomSettings bloom = settings4.bloom;
			float num7 = 0f;
			if (mainPlayer != null)
			{
				// This holds the distance to the nearest surface and defaults to 40000 when there
				// is neither a planet nor a star.
				double num8 = 40000.0;
				if (localPlanet != null)
				{
					num8 = (localPlanet.uPosition - mainPlayer.uPosition).magnitude - (double)localPlanet.realRadius;
					if (localPlanet.type != EPlanetType.Gas)
					{
						double num9 = num8 - 0.2f;
						if (num9 <= 600.0)
						{
							// lastDiff accumulates per-frame altitude change and decays by 0.97,
							// so fast movement fades the LUT. Example: a height of 300 with
							// lastDiff 60 gives contribution·0.5·0.901. Once the sum exceeds about
							// 606, num12 turns negative and Lerp clamps the result to 0.
							float num10 = Mathf.Abs((float)(num9 - this.lastPtdist));
							float num11 = this.lastDiff + num10;
							float num12 = 1f - num11 * 0.99f / 600f;
							this.inst.userLut.enabled = true;
							AmbientDesc ambientDesc = localPlanet.ambientDesc;
							UserLutModel.Settings settings5 = this.inst.userLut.settings;
							settings5.lut = ambientDesc.lutTexture;
							float b = ambientDesc.lutContribution;
							b = Mathf.Lerp(0f, b, (float)(1.0 - num9 / 600.0) * num12);
							settings5.contribution = b;
							this.inst.userLut.settings = settings5;
							this.lastPtdist = num9;
							this.lastDiff = num11 * 0.97f;
						}
						else
						{
							// Beyond 600 the fade state resets and the LUT is cleared.
							this.lastPtdist = 600.0;
							this.lastDiff = 0f;
							UserLutModel.Settings settings6 = this.inst.userLut.settings;
							settings6.contribution = 0f;
							settings6.lut = null;
							this.inst.userLut.settings = settings6;
							this.inst.userLut.enabled = false;
						}
					}
				}
				else if (localStar != null)
				{
					// Without a local planet, the nearest surface is the minimum over the star's
					// planets and the star's own view radius.
					for (int i = 0; i < localStar.planetCount; i++)
					{
						double num13 = (localStar.planets[i].uPosition - mainPlayer.uPosition).magnitude - (double)localStar.planets[i].realRadius;
						if (num13 < num8)
						{
							num8 = num13;
						}
					}
					double num14 = (localStar.uPosition - mainPlayer.uPosition).magnitude - (double)localStar.viewRadius;
					if (num14 < num8)
					{
						num8 = num14;
					}
				}
				// This also turns the LUT off in the star-system branch, where nothing else
				// disables it.
				if (num8 > 600.0)
				{
					this.inst.userLut.enabled = false;
				}
				// num7 is 0 up to 500, so the bloom threshold is 1.2 near bodies. It reaches 1 at
				// 2300, giving 0.6, and warp then pulls the threshold toward 0.13.
				num7 = (float)Maths.Clamp01((num8 - 500.0) / 1800.0);
			}
			bloom.threshold = Mathf.Lerp(1.2f, 0.6f, num7);
			bloom.threshold = Mathf.Lerp(bloom.threshold, 0.13f, num6);
			settings4.bloom = bloom;
			this.inst.bloom.settings = settings4;
		}
		else
		{
			this.postScript.profile = null;
		}
	}

	/// <summary>
	/// These statics are shared by every instance. A blur strength of 0.001 or less disables depth
	/// of field.
	/// </summary>
	public static float dofBlurStrength = 1f;

	public static bool aaOn = true;

	public static bool ssaoOn = false;

	public static bool headlight = true;

	public PostProcessingBehaviour postScript;

	public PostProcessingProfile postProfile;

	public GameCamera cameraController;

	public PostProcessingProfile menuProfile;

	public PostProcessingProfile galaxyProfile;

	private PostProcessingProfile inst;

	public SunShafts sunShaft;

	public TranslucentImageSource translucentSource;

	public Color uiNormalTint = new Color(1f, 1f, 1f, 0f);

	public Color uiTechTreeTint = new Color(1f, 1f, 1f, 0f);

	public Color uiFullscreenTint = new Color(1f, 1f, 1f, 0f);

	/// <summary>
	/// These are per-frame target values that the profile settings ease toward.
	/// </summary>
	private float focusDistance = 20f;

	private float aperture = 2f;

	private float focalLength = 50f;

	private float maxShadowDistance = 800f;

	/// <summary>
	/// These hold fade state for the planet LUT: the previous height and the decaying sum of height
	/// changes.
	/// </summary>
	private double lastPtdist = 600.0;

	private float lastDiff;
}
