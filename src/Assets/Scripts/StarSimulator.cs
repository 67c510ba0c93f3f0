/*
 * Drives how one star looks on screen. UniverseSimulator calls SetStarData once after Awake has
 * cloned the body and halo materials, then calls UpdateUniversalPosition every tick, and
 * LateUpdate publishes global shader values. SetStarData samples the owner's gradients and flares
 * at one colour parameter and installs per-star materials for the close-up surface, atmosphere and
 * particle layers. UpdateUniversalPosition places the star in log-compressed view space, sizes
 * body and halo from distance and luminosity, and, for the local star only, fades in the close-up
 * layers as the viewer approaches. The five material references are destroyed with the component.
 */
using System;
using UnityEngine;

public class StarSimulator : MonoBehaviour
{
    public UniverseSimulator universeSimulator;

    public StarData starData;

    public float lightMultiplier = 1f;

    /// <summary>
    /// Shrink factor from UniverseSimulator.VirtualMapping, rewritten on every position update. It
    /// is 1 inside the uncompressed range and smaller beyond it, and it feeds every size derived
    /// here.
    /// </summary>
    public float visualScale = 1f;

    public Renderer bodyRenderer;

    public Renderer haloRenderer;

    public Renderer massRenderer;

    public Renderer blackRenderer;

    public Renderer atmosRenderer;

    public ParticleSystem effect;

    public Renderer effectRenderer;

    public LensFlare sunFlare;

    public Light sunLight;

    public GameObject objectGroup;

    public BlackHoleHandler blackHole;

    public Color sunsetColor0 = Color.white;

    public Color sunsetColor1 = Color.white;

    public Color sunsetColor2 = Color.white;

    /// <summary>
    /// Blend weight used in LateUpdate: 0 publishes plain white as the global sunset colours, and 1
    /// publishes the sampled ones.
    /// </summary>
    public float useSunsetColor = 1f;

    /// <summary>
    /// Distance in universe units from the reference point (the local planet or the player) to the
    /// star, before view compression. It is compared against body size to fade the close-up layers.
    /// </summary>
    public double runtimeDist;

    /// <summary>
    /// A negative value means unset, and SetStarData then copies the star's colour and spectral
    /// class. A value of zero or more set beforehand overrides both, because the spectral class is
    /// only copied together with the colour.
    /// </summary>
    public float sunColorParam = -1f;

    /// <summary>
    /// The default X matches no named case, so it takes the default branch of the flare switch.
    /// </summary>
    public ESpectrType sunSpectParam = ESpectrType.X;

    private Material bodyMaterial;

    private Material haloMaterial;

    private Material massMaterial;

    private Material atmoMaterial;

    private Material effectMaterial;

    public StarMaterialBlender massMatBlender;

    public StarMaterialBlender atmoMatBlender;

    public StarMaterialBlender effectMatBlender;

    public Color sunAtmosColor;

    public Color sunriseAtmosColor;

    /// <summary>
    /// Base atmosphere thickness and effect radius, read once from fresh material instances.
    /// Keeping them lets each update derive the shader value from the current radius instead of
    /// scaling an already scaled value.
    /// </summary>
    private float _atmo_param;

    private float _effect_param;

    /// <summary>
    /// Multiplier on the star's relative position before mapping; 1 leaves it unchanged.
    /// </summary>
    public float testPosition = 1f;

    /// <summary>
    /// Packs the world position in xyz and the on-screen radius in w, for the shaders' _SunPos. w
    /// is 0 while no star data is set.
    /// </summary>
    public Vector4 posVector
    {
        get
        {
            Vector4 vector = base.transform.position;
            vector.w = ((starData == null) ? 0f : (starData.viewRadius * visualScale));
            return vector;
        }
    }

    public float solidRadius
    {
        get
        {
            return (starData == null) ? 0f : (starData.viewRadius * visualScale);
        }
    }

    /// <summary>
    /// Cloning lets each star tint its own body and halo without altering the shared assets.
    /// SetStarData writes to these clones, so it must run after Awake.
    /// </summary>
    private void Awake()
    {
        this.bodyMaterial = UnityEngine.Object.Instantiate<Material>(this.bodyRenderer.sharedMaterial);
        this.haloMaterial = UnityEngine.Object.Instantiate<Material>(this.haloRenderer.sharedMaterial);
        this.bodyRenderer.sharedMaterial = this.bodyMaterial;
        this.haloRenderer.sharedMaterial = this.haloMaterial;
    }

    /// <summary>
    /// Each field is nulled after destruction, so a repeated call skips it.
    /// </summary>
    private void OnDestroy()
    {
        if (this.bodyMaterial != null)
        {
            UnityEngine.Object.Destroy(this.bodyMaterial);
            this.bodyMaterial = null;
        }
        if (this.haloMaterial != null)
        {
            UnityEngine.Object.Destroy(this.haloMaterial);
            this.haloMaterial = null;
        }
        if (this.massMaterial != null)
        {
            UnityEngine.Object.Destroy(this.massMaterial);
            this.massMaterial = null;
        }
        if (this.atmoMaterial != null)
        {
            UnityEngine.Object.Destroy(this.atmoMaterial);
            this.atmoMaterial = null;
        }
        if (this.effectMaterial != null)
        {
            UnityEngine.Object.Destroy(this.effectMaterial);
            this.effectMaterial = null;
        }
    }

    /// <summary>
    /// Destroys any previous surface, atmosphere and effect instances before taking new ones from
    /// the blenders, then assigns the new ones to their renderers.
    /// </summary>
    private void GetStarMaterialInsts(StarData star)
    {
        if (this.massMaterial != null)
        {
            UnityEngine.Object.Destroy(this.massMaterial);
            this.massMaterial = null;
        }
        if (this.atmoMaterial != null)
        {
            UnityEngine.Object.Destroy(this.atmoMaterial);
            this.atmoMaterial = null;
        }
        if (this.effectMaterial != null)
        {
            UnityEngine.Object.Destroy(this.effectMaterial);
            this.effectMaterial = null;
        }
        this.massMaterial = this.massMatBlender.GetInstMaterial(star);
        this.atmoMaterial = this.atmoMatBlender.GetInstMaterial(star);
        this.effectMaterial = this.effectMatBlender.GetInstMaterial(star);
        this.massRenderer.sharedMaterial = this.massMaterial;
        this.atmosRenderer.sharedMaterial = this.atmoMaterial;
        this.effectRenderer.sharedMaterial = this.effectMaterial;
        // Giant stars get three times the noise tiling and one third of the chaos tiling on the
        // surface and effect materials.
        if (star.type == EStarType.GiantStar)
        {
            this.massMaterial.SetFloat("_NoiseTile", this.massMaterial.GetFloat("_NoiseTile") * 3f);
            this.massMaterial.SetFloat("_ChaosTile", this.massMaterial.GetFloat("_ChaosTile") / 3f);
            this.effectMaterial.SetFloat("_NoiseTile", this.effectMaterial.GetFloat("_NoiseTile") * 3f);
            this.effectMaterial.SetFloat("_ChaosTile", this.effectMaterial.GetFloat("_ChaosTile") / 3f);
        }
    }

    public void SetStarData(StarData star)
    {
        this.starData = star;
        if (this.sunColorParam < 0f)
        {
            this.sunColorParam = star.color;
            this.sunSpectParam = star.spectr;
        }
        // Every gradient and curve is sampled at the same colour parameter. This reads the owner,
        // so universeSimulator must be set first.
        this.bodyMaterial.SetColor("_SunCenterColor", this.universeSimulator.sunBodyColor1.Evaluate(this.sunColorParam));
        this.bodyMaterial.SetColor("_SunGlowColor", this.universeSimulator.sunBodyColor2.Evaluate(this.sunColorParam));
        this.haloMaterial.color = this.universeSimulator.sunHaloColor.Evaluate(this.sunColorParam);
        this.sunsetColor0 = this.universeSimulator.sunsetColor0.Evaluate(this.sunColorParam);
        this.sunsetColor1 = this.universeSimulator.sunsetColor1.Evaluate(this.sunColorParam);
        this.sunsetColor2 = this.universeSimulator.sunsetColor2.Evaluate(this.sunColorParam);
        this.sunLight.color = this.universeSimulator.sunLightColor.Evaluate(this.sunColorParam);
        this.sunLight.intensity = this.universeSimulator.sunLightMultiplier.Evaluate(this.sunColorParam);
        this.sunAtmosColor = this.universeSimulator.sunAtmosColor.Evaluate(this.sunColorParam);
        this.sunriseAtmosColor = this.universeSimulator.sunriseAtmosColor.Evaluate(this.sunColorParam);
        switch (this.sunSpectParam)
        {
            case ESpectrType.M:
                this.sunFlare.flare = this.universeSimulator.sunFlareM;
                break;
            case ESpectrType.K:
                this.sunFlare.flare = this.universeSimulator.sunFlareK;
                break;
            case ESpectrType.G:
                this.sunFlare.flare = this.universeSimulator.sunFlareG;
                break;
            case ESpectrType.F:
                this.sunFlare.flare = this.universeSimulator.sunFlareF;
                break;
            case ESpectrType.A:
                this.sunFlare.flare = this.universeSimulator.sunFlareA;
                break;
            case ESpectrType.B:
                this.sunFlare.flare = this.universeSimulator.sunFlareB;
                break;
            case ESpectrType.O:
                this.sunFlare.flare = this.universeSimulator.sunFlareO;
                break;
            // Classes with no named case fall back by star type. Neutron stars and black holes get
            // their own flares, and all other types use the X flare.
            default:
                if (star.type == EStarType.NeutronStar)
                {
                    this.sunFlare.flare = this.universeSimulator.sunFlareN;
                }
                else if (star.type == EStarType.BlackHole)
                {
                    this.sunFlare.flare = this.universeSimulator.sunFlareD;
                }
                else
                {
                    this.sunFlare.flare = this.universeSimulator.sunFlareX;
                }
                break;
        }
        // Black holes get a child group holding an instance of the configured black-hole prefab.
        // UpdateUniversalPosition turns and scales this group every tick.
        if (star.type == EStarType.BlackHole)
        {
            this.objectGroup = new GameObject("object");
            this.objectGroup.transform.parent = base.transform;
            this.objectGroup.transform.localPosition = Vector3.zero;
            this.objectGroup.transform.localRotation = Quaternion.identity;
            this.objectGroup.transform.localScale = Vector3.one;
            this.blackHole = UnityEngine.Object.Instantiate<BlackHoleHandler>(Configs.builtin.blackHolePrefab, this.objectGroup.transform);
            this.blackHole.radius = this.starData.viewRadius;
        }
        // The new instances must exist before their base values are read. The reads must also
        // precede the scaled writes below, or the stored base would already be scaled.
        this.GetStarMaterialInsts(star);
        this._atmo_param = this.atmoMaterial.GetFloat("_AtmoThickness");
        this._effect_param = this.effectMaterial.GetFloat("_Radius1");
        this.atmoMaterial.SetVector("_SunPos", this.posVector);
        // Example: a base thickness of 10 and a solid radius of 50 give 10 × 50 × 0.04 = 20.
        this.atmoMaterial.SetFloat("_AtmoThickness", this._atmo_param * this.solidRadius * 0.04f);
        this.effectMaterial.SetVector("_SunPos", this.posVector);
        this.effectMaterial.SetFloat("_Radius1", this._effect_param * this.solidRadius * 0.04f);
        // Sizes are multiples of the solid radius. The surface and black sphere span one diameter,
        // and the atmosphere spans 7 radii and sits 0.6 radii forward.
        this.massRenderer.transform.localScale = Vector3.one * (this.solidRadius * 2f);
        this.atmosRenderer.transform.localScale = Vector3.one * (this.solidRadius * 7f);
        this.atmosRenderer.transform.localPosition = new Vector3(0f, 0f, 0.6f * this.solidRadius);
        this.blackRenderer.transform.localScale = Vector3.one * (this.solidRadius * 2f);
        this.effect.transform.localScale = Vector3.one * (0.04f * this.solidRadius);
        // The close-up layers start hidden; the position update shows them only for the local star
        // when it is near.
        this.massRenderer.gameObject.SetActive(false);
        this.effect.gameObject.SetActive(false);
    }

    public void UpdateUniversalPosition(Vector3 playerLPos, VectorLF3 playerUPos, Vector3 cameraPos, Quaternion cameraRot)
    {
        // Nothing happens until SetStarData has run.
        if (this.starData == null)
        {
            return;
        }
        PlanetData localPlanet = GameMain.localPlanet;
        VectorLF3 uPosition = this.starData.uPosition;
        // On a planet, the offset is taken from the planet and rotated into its spinning frame. In
        // space, it is taken from the player's universe position.
        if (localPlanet != null)
        {
            uPosition -= localPlanet.uPosition;
            uPosition = Maths.QInvRotateLF(localPlanet.runtimeRotation, uPosition);
        }
        else
        {
            uPosition -= playerUPos;
        }
        uPosition *= (double)this.testPosition;
        Vector3 localPosition;
        float num;
        // Camera-relative log compression keeps far stars within view range. num is the matching
        // shrink factor.
        UniverseSimulator.VirtualMapping(uPosition.x, uPosition.y, uPosition.z, cameraPos, out localPosition, out num);
        base.transform.localPosition = localPosition;
        this.visualScale = num;
        // num3 and num4 express the same distance in units of 40,000 and 2,400,000.
        double num2 = Math.Sqrt(uPosition.x * uPosition.x + uPosition.y * uPosition.y + uPosition.z * uPosition.z);
        float num3 = (float)(num2 / 40000.0);
        float num4 = (float)(num2 / 2400000.0);
        this.runtimeDist = num2;
        Vector3 b2;
        b2.x = (float)(uPosition.x / num2);
        b2.y = (float)(uPosition.y / num2);
        b2.z = (float)(uPosition.z / num2);
        Vector3 vector = base.transform.TransformDirection(new Vector3(0f, 0f, 1f));
        Vector3 vector2 = b2 - vector;
        // The star is re-aimed only when its unit direction has moved: by a squared change above
        // 0.01 beyond 2,400,000 units, or above 1e-10 nearer in. Small jitter is therefore ignored
        // for far stars.
        if (vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z > ((num4 > 1f) ? 0.01 : 1E-10))
        {
            base.transform.forward = b2;
        }
        // Halo weight from the log distance in star radii. num6 is 0 while ln(num3/radius + 1) ≤ 1
        // and reaches 1 at 3; for example, num3/radius = 19.09 gives ln 20.09 ≈ 3, so num6 = 1.
        // num7 is the complementary flare weight, taken before num6 is cubed, so the halo shows
        // far away and the flare close up.
        float num5 = (float)Math.Log((double)(num3 / this.starData.radius + 1f));
        float num6 = (num5 - 1f) * 0.5f;
        if (num6 > 1f)
        {
            num6 = 1f;
        }
        else if (num6 < 0f)
        {
            num6 = 0f;
        }
        float num7 = 1f - num6;
        num6 = num6 * num6 * num6;
        // A boost that grows as the star gets nearer. At distance 0, num8 is 20/3 ≈ 6.67, and
        // applying ln x + 1 twice brings it to about 2.06. At num4 = 17 it is exactly 1, and
        // beyond that it stays below 1 and is left unchanged.
        float num8 = 20f / (num4 + 3f);
        float num9 = this.starData.luminosity;
        if (num8 > 1f)
        {
            num8 = (float)Math.Log((double)num8) + 1f;
            num8 = (float)Math.Log((double)num8) + 1f;
        }
        // Luminosity above 1 is compressed once the same way.
        if (num9 > 1f)
        {
            num9 = (float)Math.Log((double)num9) + 1f;
        }
        float num10 = num8 * num9;
        // Products below 1 are lifted halfway toward 1, so 0.2 becomes 0.6.
        if (num10 < 1f)
        {
            num10 = num10 * 0.5f + 0.5f;
        }
        // Halo size uses the view scale and the brightness before fading, shrunk further for stars
        // with radius below 1.
        float num11 = (float)Math.Pow((double)num, 0.15);
        num11 *= (float)Math.Pow((double)num10, 0.4);
        if (this.starData.radius < 1f)
        {
            num11 *= this.starData.radius;
        }
        // Only the halo intensity is faded by the cubed distance weight; the halo size computed
        // above is not.
        num10 *= num6;
        this.haloMaterial.SetFloat("_Multiplier", num10 * 1.5f);
        this.sunFlare.brightness = num7 * 0.1f;
        // Example: at scale 1 and radius 1, the body is 6000 units across.
        float d = num * 6000f * this.starData.radius;
        float d2 = num11 * 3000f;
        // A scale is rewritten only when it differs from the current one by more than one unit.
        float num12 = this.bodyRenderer.transform.localScale.x - d;
        if (num12 > 1f || num12 < -1f)
        {
            this.bodyRenderer.transform.localScale = new Vector3(d, d, d);
        }
        num12 = this.haloRenderer.transform.localScale.x - d2;
        if (num12 > 1f || num12 < -1f)
        {
            this.haloRenderer.transform.localScale = new Vector3(d2, d2, d2);
        }
        // This one inverse rotation is applied both to the black-hole group and to the surface and
        // effect layers below.
        Quaternion rotation = Quaternion.Inverse(GameMain.data.relativeRot);
        if (this.objectGroup != null)
        {
            this.objectGroup.transform.rotation = rotation;
            this.objectGroup.transform.localScale = new Vector3(num, num, num);
        }
        bool flag = this.starData.type == EStarType.BlackHole;
        // Each enabled flag is compared before it is assigned, so it is written only when it
        // changes. The body hides below view scale 0.001 and for black holes.
        if (this.bodyRenderer.enabled != (this.visualScale > 0.001f && !flag))
        {
            this.bodyRenderer.enabled = (this.visualScale > 0.001f && !flag);
        }
        if (this.haloRenderer.enabled != num6 > 1E-05f)
        {
            this.haloRenderer.enabled = (num6 > 1E-05f);
        }
        if (this.atmosRenderer.enabled != !flag)
        {
            this.atmosRenderer.enabled = !flag;
        }
        if (this.effectRenderer.enabled != !flag)
        {
            this.effectRenderer.enabled = !flag;
        }
        if (this.sunFlare.enabled != num7 > 1E-05f)
        {
            this.sunFlare.enabled = (num7 > 1E-05f);
        }
        float a = 1f;
        // During a guide mission, the fade distances are multiplied by a. It is 8 while elapseTime
        // is 40 or less and falls linearly to 1 at 60; at 50 it is 8 − 7 × 0.5 = 4.5.
        if (GameMain.data.guideMission != null)
        {
            a = 8f - 7f * Mathf.Clamp01((GameMain.data.guideMission.elapseTime - 40f) / 20f);
        }
        // Only the local star blends from its distant body to the close-up layers.
        if (GameMain.localStar == this.starData)
        {
            float from = 1f;
            float to = 0f;
            if (this.starData.type == EStarType.MainSeqStar)
            {
                from = d * 0.7f * a;
                to = d * 0.3f * a;
            }
            else if (this.starData.type == EStarType.GiantStar)
            {
                from = d * 6f;
                to = d * 3f;
            }
            else
            {
                from = d * 100f;
                to = d * 50f;
            }
            // num13 is 0 when runtimeDist ≥ from and 1 when it is ≤ to. Example: a main-sequence
            // star with d = 6000 and a = 1 gives from = 4200 and to = 1800, so at distance 3000
            // num13 = 0.5 and the body and close-up layers share the weight.
            float num13 = Mathf.InverseLerp(from, to, (float)this.runtimeDist);
            this.bodyMaterial.SetFloat("_Multiplier", 1f - num13);
            // Black holes keep the close-up layers hidden and instead scale the flare by the halo
            // brightness.
            if (this.starData.type == EStarType.BlackHole)
            {
                this.massRenderer.gameObject.SetActive(false);
                this.atmosRenderer.gameObject.SetActive(false);
                this.effect.gameObject.SetActive(false);
                this.sunFlare.brightness *= num10;
                if (this.sunFlare.enabled != num10 > 0.001f)
                {
                    this.sunFlare.enabled = (num10 > 0.001f);
                }
            }
            else if (num13 > 0.001f)
            {
                this.massRenderer.gameObject.SetActive(true);
                this.effect.gameObject.SetActive(true);
                this.atmosRenderer.gameObject.SetActive(true);
                this.massRenderer.transform.rotation = rotation;
                this.effectRenderer.transform.rotation = rotation;
                this.massMaterial.SetFloat("_Multiplier", num13 * 4f);
                this.atmoMaterial.SetFloat("_Multiplier", num13);
                this.atmoMaterial.SetVector("_SunPos", this.posVector);
                this.effectMaterial.SetVector("_SunPos", this.posVector);
                this.effectMaterial.SetFloat("_Intensity", num13);
                // Only a stopped particle system is started, so a running one is not restarted
                // every tick.
                if (this.effect.isStopped)
                {
                    this.effect.Play();
                }
                this.atmoMaterial.SetFloat("_AtmoThickness", this._atmo_param * this.solidRadius * 0.04f);
                this.effectMaterial.SetFloat("_Radius1", this._effect_param * this.solidRadius * 0.04f);
                this.massRenderer.transform.localScale = Vector3.one * (this.solidRadius * 2f);
                // The atmosphere shell is placed at the player's local position and turned with
                // the camera.
                this.atmosRenderer.transform.position = playerLPos;
                this.atmosRenderer.transform.rotation = cameraRot;
                this.atmosRenderer.transform.localScale = Vector3.one * (this.solidRadius * 7f);
                this.effect.transform.localScale = Vector3.one * (0.04f * this.solidRadius);
                // The flare dims as the close-up layers fade in.
                this.sunFlare.brightness *= 1f - num13;
                if (this.sunFlare.enabled != this.sunFlare.brightness > 0.001f)
                {
                    this.sunFlare.enabled = (this.sunFlare.brightness > 0.001f);
                }
            }
            else
            {
                this.massRenderer.gameObject.SetActive(false);
                this.atmosRenderer.gameObject.SetActive(false);
                this.effect.gameObject.SetActive(false);
            }
            this.blackRenderer.transform.localScale = Vector3.one * (this.solidRadius * 2f);
        }
    }

    private void LateUpdate()
    {
        // Only the local star lights the scene and sets the global sun direction and sunset
        // colours that shaders read.
        this.sunLight.enabled = (GameMain.localStar == this.starData);
        if (GameMain.localStar == this.starData)
        {
            Vector3 forward = base.transform.forward;
            Shader.SetGlobalVector("_Global_SunDir", new Vector4(forward.x, forward.y, forward.z, 0f));
            Shader.SetGlobalColor("_Global_SunsetColor0", Color.Lerp(Color.white, this.sunsetColor0, this.useSunsetColor));
            Shader.SetGlobalColor("_Global_SunsetColor1", Color.Lerp(Color.white, this.sunsetColor1, this.useSunsetColor));
            Shader.SetGlobalColor("_Global_SunsetColor2", Color.Lerp(Color.white, this.sunsetColor2, this.useSunsetColor));
        }
        // In Unity a higher render queue draws later, so the local star's body and halo render
        // after those of other stars.
        this.bodyMaterial.renderQueue = ((GameMain.localStar == this.starData) ? 2981 : 2979);
        this.haloMaterial.renderQueue = ((GameMain.localStar == this.starData) ? 2981 : 2979);
        this.blackRenderer.enabled = (GameMain.localStar == this.starData && this.starData.type != EStarType.BlackHole);
    }
}
