/*
 * Runs the globe view of the local planet by switching the camera into planet mode and fading a
 * value toward a target at 1.2 per second. FadeIn turns the planet camera to a start rotation
 * taken from the current view; FadeOut restores the ground camera posers and lets the fade fall
 * until the view closes. The polar mark shows and a feature key is registered only once the fade
 * is full. N turns the view to a north-up orientation.
 */
using UnityEngine;

public class UIGlobemap : ManualBehaviour
{
    public UIGame uiGame;
    private GameCamera gameCamera;
    public GameObject polarMark;
    private float fade;
    private float fadeTarget;
    private const float minFade = 0.0f;
    private const float maxFade = 1f;
    private const float fadeSpeed = 1.2f;
    private float origin_yaw;
    private float origin_pitch;
    private Quaternion start_rotation;
    public float modeEnterTime;

    /// <summary>
    /// True only while open with the fade fully reached.
    /// </summary>
    public bool modeReady => this.active && (double) this.fade >= 1.0;

    protected override bool _OnInit()
    {
        this.gameCamera = GameCamera.instance;
        this.uiGame = UIRoot.instance.uiGame;
        return true;
    }

    protected override void _OnFree()
    {
        this.gameCamera = (GameCamera) null;
        this.uiGame = (UIGame) null;
    }

    protected override void _OnOpen()
    {
        this.modeEnterTime = 0.0f;
        this.gameCamera.planetMode = true;
    }

    protected override void _OnClose()
    {
        this.gameCamera.planetMode = false;
        this.fade = 0.0f;
        this.fadeTarget = 0.0f;
        this.polarMark.SetActive(false);
        this.modeEnterTime = 0.0f;
    }

    protected override void _OnUpdate()
    {
        // Toggles the mark only when its state changes instead of every frame.
        bool showMark = !this.uiGame.hideAllUI0 && this.modeReady;
        if (showMark != this.polarMark.activeSelf) {
            this.polarMark.SetActive(showMark);
        }
        if (GameMain.localPlanet == null)
            this.CloseImmediate();
        if ((double) this.fade < (double) this.fadeTarget)
        {
            this.fade += Time.deltaTime * 1.2f;
            this.fade = Mathf.Clamp(this.fade, 0.0f, 1f);
        }
        else if ((double) this.fade > (double) this.fadeTarget)
        {
            this.fade -= Time.deltaTime * 1.2f;
            this.fade = Mathf.Clamp(this.fade, 0.0f, 1f);
        }
        // The view closes itself once a fade-out has fully reached zero.
        if ((double) this.fade <= 0.0 && (double) this.fadeTarget <= 0.0)
            this._Close();
        if (this.modeReady)
        {
            this.modeEnterTime += Time.deltaTime;
            // After more than 4 seconds of full fade, the key is registered at most once every 60
            // frames.
            if ((double) this.modeEnterTime > 4.0 && Time.frameCount % 60 == 0)
                GameMain.history.RegFeatureKey(1000105);
        }
        if (!VFInput.inFullscreenGUI)
        {
            if (Input.GetKeyDown(KeyCode.N) && !VFInput.inputing)
                this.NKey();
            if (VFInput.escape)
            {
                VFInput.UseEscape();
                this.FadeOut();
                VFInput.ResetAllAxes();
            }
        }
        // The rest runs only while fading out, steering the planet camera back to the rotation it
        // opened with.
        if ((double) this.fadeTarget > 0.0)
            return;
        PlanetPoser planetPoser = this.gameCamera.planetPoser;
        planetPoser.rotationWanted = this.start_rotation;
        // Keeps the wanted distance at least 40% of the maximum.
        planetPoser.distWanted = Mathf.Max(planetPoser.dist, planetPoser.distMax * 0.4f);
        // Once both the up and forward axes are within 12 degrees of the start rotation, the fade
        // snaps to zero, so closing does not wait for the timed fade.
        if ((double) Vector3.Angle(planetPoser.rotation * Vector3.up, this.start_rotation * Vector3.up) >= 12.0 || (double) Vector3.Angle(planetPoser.rotation * Vector3.forward, this.start_rotation * Vector3.forward) >= 12.0)
            return;
        this.fade = this.fadeTarget;
    }

    public void FadeIn()
    {
        this._Open();
        PlanetPoser planetPoser = this.gameCamera.planetPoser;
        this.fadeTarget = 1f;
        Transform transform = GameCamera.main.transform;
        // Up is the radial direction from the planet centre; forward is the camera's right crossed
        // with it, which is horizontal on the surface.
        Vector3 up = transform.position.normalized;
        Vector3 forward = Vector3.Cross(transform.right, up).normalized;
        this.start_rotation = planetPoser.rotationWanted = Quaternion.LookRotation(forward, up);
        planetPoser.distWanted = planetPoser.distMax;
        planetPoser.ToWanted();
        this.origin_yaw = this.gameCamera.generalYaw;
        // Pitch is not read from the camera; leaving always restores this fixed 0.2.
        this.origin_pitch = 0.2f;
    }

    public void FadeOut()
    {
        this.fadeTarget = 0.0f;
        this.gameCamera.rtsPoser.yawWanted = this.origin_yaw;
        this.gameCamera.buildPoser.yawWanted = this.origin_yaw;
        this.gameCamera.rtsPoser.pitchCoefWanted = this.origin_pitch;
        this.gameCamera.buildPoser.pitchCoefWanted = this.origin_pitch;
        this.gameCamera.rtsPoser.distCoefWanted = 0.7f;
        this.gameCamera.buildPoser.distCoefWanted = 0.7f;
        this.gameCamera.rtsPoser.ToWanted();
        this.gameCamera.buildPoser.ToWanted();
        // When the player is sailing the view closes at once, with a 5-frame immediate blend,
        // instead of fading.
        if (!GameMain.mainPlayer.sailing)
            return;
        this.gameCamera.gameBlender.immediateBlendFrames = 5;
        this._Close();
    }

    public void ResetPlanetPoser()
    {
        PlanetPoser planetPoser = this.gameCamera.planetPoser;
        planetPoser.rotation = planetPoser.rotationWanted = this.start_rotation;
        planetPoser.dist = planetPoser.distWanted = Mathf.Max(planetPoser.dist, planetPoser.distMax * 0.4f);
    }

    public void CloseImmediate()
    {
        this.FadeOut();
        this.gameCamera.gameBlender.immediateBlendFrames = 5;
        this._Close();
    }

    /// <summary>
    /// Works only above 0.3 fade. It builds a rotation whose forward points along world up
    /// projected onto the plane at the view's up, giving a north-up view.
    /// </summary>
    public void NKey()
    {
        if ((double) this.fade <= 0.300000011920929)
            return;
        Vector3 up = this.gameCamera.planetPoser.rotation * Vector3.up;
        Vector3 axis = Vector3.up;
        Vector3 right = Vector3.Cross(up, axis).normalized;
        // A normalized near-zero vector becomes zero, so this skips only when the view's up is
        // almost parallel to world up, as over a pole.
        if ((double) right.sqrMagnitude <= 0.100000001490116)
            return;
        Vector3 forward = Vector3.Cross(right, up);
        this.gameCamera.planetPoser.rotationWanted = Quaternion.LookRotation(forward, up);
    }
}
