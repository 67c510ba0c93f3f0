/*
 * Shows one advisor tip at a time as a panel with portrait, text and voice clip. A single fadeTime
 * value between 0 and 1 drives the panel, and _OnLateUpdate maps it through animation curves into
 * position, width, circle sizes and alpha. RequestAdvisorTip filters tip ids and queues them by
 * priority, Serve pops the queue front into RunAdvisorTip, and RunAdvisorTip parks the proto in
 * nextTip. DoFade promotes nextTip through RollNext when a fade-in reaches 1 or when the
 * half-second switchCountDown runs out, and PlayAdvisorTip then starts the audio and lays out the
 * text. _OnUpdate times how long the tip stays, marks it as seen through a feature key, and sets
 * fadeTarget to 0 so DoFade closes the panel once fadeTime is back at 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAdvisorTip : ManualBehaviour
{
    public RectTransform lowParent;
    public RectTransform highParent;
    public RectTransform rectTrans;
    public RectTransform panelTrans;
    public AudioSource ausrc;
    public Text tipText;
    public Image rotatingCircle;
    public Image circle0;
    public Image circle1;
    public Image circle2;
    public Image circle_audio;
    public Image advisorPortrait;
    public Image advisorPortraitBg;
    public Image advisorPortraitEm;
    public CanvasGroup portraitCanvas;
    public AnimationCurve rectYCurve;
    public AnimationCurve panelWCurve;
    public AnimationCurve circle0RCurve;
    public AnimationCurve circle1RCurve;
    public AnimationCurve circle2RCurve;
    public AnimationCurve portraitAlphaCurve;
    /// <summary>
    /// Normalized show progress, from 0 (hidden) to 1 (fully shown); every layout curve in
    /// _OnLateUpdate is evaluated at this value.
    /// </summary>
    public float fadeTime;
    /// <summary>
    /// The value DoFade moves fadeTime toward: 0 asks for a fade-out and close, 1 for a fade-in.
    /// </summary>
    public float fadeTarget;
    /// <summary>
    /// Seconds the current tip has been fully shown with no switch pending; it is reset to 0 at any
    /// other time.
    /// </summary>
    public float playTime;
    /// <summary>
    /// Nonzero while swapping to nextTip; it counts down from 1 to 0 at 2 per second.
    /// </summary>
    public float switchCountDown;
    /// <summary>
    /// The tip waiting for RollNext to promote it; each RunAdvisorTip call overwrites it.
    /// </summary>
    private AdvisorTipProto nextTip;
    private string tipString;
    /// <summary>
    /// Extra text and panel width that PlayAdvisorTip chooses for long scripts.
    /// </summary>
    private float widthAdd;
    /// <summary>
    /// Global audio volume, refreshed on init, open and every update, and multiplied into each
    /// SetVolume call.
    /// </summary>
    private float sysvol = 1f;
    public AdvisorTipProto playingTip { get; private set; }
    private Material circleAudioMat;
    private ComputeBuffer audioSampleBuffer;
    private float portraitEmission;
    /// <summary>
    /// Seconds left in the double-click window that OnPanelClick opens.
    /// </summary>
    public float dblPanelClick;
    /// <summary>
    /// Queued tip ids in ascending Priority; tips with equal priority keep the order they were
    /// requested in.
    /// </summary>
    public List<int> requests;
    public void SetVolume(float vol)
    {
        // Clamps the level to 0..1 before scaling, so fade values outside that range cannot
        // overdrive the source; for example, vol 1.2 with sysvol 0.5 gives 0.5.
        ausrc.volume = Mathf.Clamp01(vol) * sysvol;
    }
    public void SetAdvisorEmission(float em)
    {
        portraitEmission = em;
        // Alpha maps emission 0..1 onto 0.2..1, so the emission layer never disappears fully; em
        // 0.5 gives alpha 0.6.
        advisorPortraitEm.color = new Color(1f, 1f, 1f, em * 0.8f + 0.2f);
    }
    public void SetAdvisorEmissionByAudio(float nt, float[] samples, int channels)
    {
        if(samples != null && samples.Length > 1)
        {
            // Rounds nt onto the sample array, then truncates to a multiple of channels so the
            // index lands on the first channel of a frame. With 1001 samples, nt 0.501 and 2
            // channels, 501.5 truncates to 501 and then becomes 500.
            int size = samples.Length - 1;
            int idx = (int)((nt * size) + 0.5);
            idx /= channels;
            idx *= channels;
            // Amplifies the sample by 20 and clamps it, so amplitude 0.03 gives 0.6. The Lerp then
            // moves only 18% of the way per call, smoothing the flicker: from 0 the first step
            // reaches 0.108.
            float sampleVal = Mathf.Clamp01(Mathf.Abs(samples[idx] * 20f));
            SetAdvisorEmission(Mathf.Lerp(portraitEmission, sampleVal, 0.18f));
        }
    }
    public void OnPanelClick()
    {
        // A second click within 0.3 s dismisses the tip; a single click only brings the panel to
        // the front.
        if(dblPanelClick > 0)
        {
            this.FadeOutAndStop();
        }
        else
        {
            transform.SetAsLastSibling();
        }
        dblPanelClick = 0.3f;
    }
    public void FadeOutAndStop()
    {
        // Acts only while open. Target 0 lets DoFade shrink the panel and close it, while the
        // audio and text stop at once.
        if(active)
        {
            fadeTarget = 0.0f;
            StopAdvisorTip();
        }
        return;
    }
    void StopAdvisorTip()
    {
        if (ausrc.isPlaying)
        {
            ausrc.Stop();
        }
        tipString = string.Empty;
        tipText.text = string.Empty;
        return;
    }
    void PlayAdvisorTip()
    {
        if(playingTip != null)
        {
            this.SetVolume(1f);
            this.ausrc.clip = playingTip.auclip;
            if (ausrc.clip != null)
            {
                ausrc.time = 0f;
                ausrc.Play();
                // Copies no more samples than the buffer holds, so a longer sample array is cut
                // short.
                this.audioSampleBuffer.SetData(playingTip.samples, 0, 0, playingTip.samples.Length < audioSampleBuffer.count ? playingTip.samples.Length : audioSampleBuffer.count);
                this.circleAudioMat.SetBuffer("_SampleBuffer", this.audioSampleBuffer);
            }
            tipString = playingTip.script;
            // The text is first laid out at the base width of 340, so preferredHeight reflects the
            // unwidened layout, and that height picks the widening step below.
            this.tipText.rectTransform.sizeDelta = new Vector2(340f, 30f);
            this.tipText.text = tipString;
            int height = (int)(this.tipText.preferredHeight / 2f);
            this.widthAdd = 0f;
            // Half the preferred height selects the extra width in steps of 100: over 45 adds 100,
            // and so on up to over 75, which adds 400.
            if(height > 75)
            {
                this.widthAdd = 400f;
            }
            else
            if(height > 65)
            {
                this.widthAdd = 300f;
            }
            else
            if(height > 55)
            {
                this.widthAdd = 200f;
            }
            else
            if (height > 45)
            {
                this.widthAdd = 100f;
            }
            this.tipText.rectTransform.sizeDelta = new Vector2(340f + this.widthAdd, 30f);
            // Measures the height again after widening. The text top sits at -102 plus that half
            // height, but never above -65. For example, preferredHeight 120 gives 60 and widthAdd
            // 200; if the wider layout measures 80, y becomes max(-65, -62) = -62.
            height = (int)(this.tipText.preferredHeight / 2f);
            this.tipText.rectTransform.anchoredPosition = new Vector2(this.tipText.rectTransform.anchoredPosition.x, Mathf.Max(-65, -102 + height));
        }
    }
    public void RunAdvisorTip(int id)
    {
        AdvisorTipProto advisorTipProto = LDB.advisorTips.Select(id);
        if (advisorTipProto == null)
        {
            return;
        }
        // There are three cases. If the panel is closed, _Open starts a fade-in that ends in
        // RollNext. If it is still fading in, target 1 lets that same RollNext pick up this tip.
        // If it is fully shown, a switch countdown starts unless one is already running, in which
        // case the new nextTip simply replaces the older one.
        nextTip = advisorTipProto;
        if (!active)
        {
            this._Open();
        }
        else
        {
            if(fadeTime < 1f)
            {
                fadeTarget = 1f;
            }
            else
            {
                if (switchCountDown <= 0f)
                {
                    switchCountDown = 1f;
                }
            }
        }
    }
    void RollNext()
    {
        // Promotes the parked tip and resets the clock; a null nextTip means nothing is waiting,
        // so the panel closes.
        playingTip = nextTip;
        nextTip = null;
        this.playTime = 0f;
        if(playingTip == null)
        {
            _Close();
        }
        else
        {
            PlayAdvisorTip();
        }
    }

  
    protected override void _OnCreate()
    {
        this.requests = new List<int>();
        // A private copy of the material lets this component bind its own sample buffer without
        // changing the shared asset; _OnDestroy destroys the copy and releases the buffer.
        this.circleAudioMat = circle_audio.material = Instantiate(circle_audio.material);
        // Holds 5,760,000 four-byte elements; PlayAdvisorTip caps each upload at this count.
        audioSampleBuffer = new ComputeBuffer(5760000, 4); 
        circleAudioMat.SetBuffer("_SampleBuffer", audioSampleBuffer);
    }
    protected override void _OnDestroy()
    {
        this.requests = null;
        if (circleAudioMat) { Destroy(circleAudioMat); circleAudioMat = null; }
        if (this.audioSampleBuffer != null) { audioSampleBuffer.Release(); audioSampleBuffer = null; }
    }
    protected override bool _OnInit()
    {
        this.requests.Clear();
        this.sysvol = VFAudio.audioVolume * 1.0f;
        return true;
    }
    protected override void _OnFree()
    {
        this.requests.Clear();
    }
    protected override void _OnOpen()
    {
        this.sysvol = VFAudio.audioVolume * 1.0f;
        this.fadeTarget = 1f;
        this.fadeTime = 0f;
        this.playTime = 0f;
        this.switchCountDown = 0f;
        // Attaches to highParent when it is active in the hierarchy, otherwise to lowParent;
        // worldPositionStays false keeps the local anchored layout.
        RectTransform rectTransform = this.highParent.gameObject.activeInHierarchy ? this.highParent : this.lowParent;
        if(rectTrans.parent != rectTransform)
        {
            this.rectTrans.SetParent(rectTransform, false);
        }
        transform.SetAsLastSibling();
        SetAdvisorEmission(0f);
    }
    protected override void _OnClose()
    {
        this.fadeTarget = 0f;
        this.fadeTime = 0f;
        this.playTime = 0f;
        this.switchCountDown = 0f;
        this.widthAdd = 0f;
        this.nextTip = null;
        // Clearing both tips means the next RequestAdvisorTip compares against the default
        // threshold of 10000.
        this.playingTip = null;
        StopAdvisorTip();
        SetAdvisorEmission(0f);
    }
    protected override void _OnUpdate()
    {
        this.sysvol = VFAudio.audioVolume * 1.0f;
        float dt = Time.deltaTime;
        this.dblPanelClick -= dt;
        if (this.dblPanelClick < 0) dblPanelClick = 0f;
        if (playingTip != null)
        {
            // The display window in seconds comes from the proto. With a clip, both ends shift so
            // the minimum becomes clip length plus 0.5: MinLength 3, MaxLength 8 and a 6 s clip
            // give delta 3.5, start 6.5 and end 11.5.
            float start = playingTip.MinLength;
            float end = playingTip.MaxLength;
            if (this.playingTip.auclip != null)
            {
                float delta = playingTip.auclip.length + 0.5f - start;
                start += delta;
                end += delta;
            }
            // Time counts only while the tip is fully shown and not switching, so every fade or
            // swap restarts the clock.
            if (fadeTime == 1f && switchCountDown == 0f)
            {
                this.playTime += dt;
            }
            else
            {
                this.playTime = 0f;
            }
            // Past the maximum time the tip fades out, and DoFade closes the panel once fadeTime
            // is back at 0.
            if (this.playTime >= end)
            {
                this.fadeTarget = 0f;
                this.tipText.text = string.Empty;
                this.tipString = string.Empty;
            }
            // After 70% of the minimum time (4.55 s when start is 6.5) the tip is recorded as seen
            // under 2000000 plus its ID, the same key RequestAdvisorTip checks to drop repeats.
            if(this.playTime > start * 0.7f)
            {
                GameMain.history.RegFeatureKey(2000000 + playingTip.ID);
            }
            if (this.playingTip.auclip != null)
            {
                if(this.ausrc.isPlaying)
                {
                    this.circle_audio.enabled = true;
                    this.SetAdvisorEmissionByAudio(ausrc.time / ausrc.clip.length, playingTip.samples, ausrc.clip.channels);
                    // Each frame, rebinds the buffer and passes the sample count and normalized
                    // play position to the audio circle's material.
                    this.circleAudioMat.SetBuffer("_SampleBuffer", this.audioSampleBuffer);
                    this.circleAudioMat.SetInt("_SampleCount", playingTip.samples.Length);
                    this.circleAudioMat.SetFloat("_SampleTime", ausrc.time / ausrc.clip.length);
                }
                else
                {
                    this.circle_audio.enabled = false;
                    this.SetAdvisorEmission(0);
                }
            }
            else
            {
                this.circle_audio.enabled = false;
                if(playTime > 0f)
                {
                    // Without audio the portrait pulses with sin(3t) between emission 0 and 1, one
                    // cycle about every 2.09 s.
                    this.SetAdvisorEmission(Mathf.Sin(playTime * 3f) * 0.5f + 0.5f);
                }
                else
                {
                    this.SetAdvisorEmission(0);
                }
            }
        }
        else
        {
            this.SetAdvisorEmission(0);
        }
        DoFade(dt);
    }
    protected override void _OnLateUpdate()
    {
        // Extra width grows linearly from none at fadeTime 0.6 to the full widthAdd at 1; below
        // 0.6 the term is negative and narrows the curve width.
        float panelW = this.panelWCurve.Evaluate(this.fadeTime) + this.widthAdd * (this.fadeTime - 0.6f) / 0.4f;
        this.rectTrans.anchoredPosition = new Vector2(-200f, this.rectYCurve.Evaluate(this.fadeTime));
        this.panelTrans.sizeDelta = new Vector2(panelW, this.panelTrans.sizeDelta.y);
        this.circle0.rectTransform.sizeDelta = Vector2.one * this.circle0RCurve.Evaluate(this.fadeTime);
        this.circle1.rectTransform.sizeDelta = Vector2.one * this.circle1RCurve.Evaluate(this.fadeTime);
        this.circle2.rectTransform.sizeDelta = Vector2.one * this.circle2RCurve.Evaluate(this.fadeTime);
        this.advisorPortraitBg.color = new Color(this.advisorPortraitBg.color.r, this.advisorPortraitBg.color.g, this.advisorPortraitBg.color.b, portraitAlphaCurve.Evaluate(this.fadeTime));
        this.portraitCanvas.alpha = portraitAlphaCurve.Evaluate(this.fadeTime);
        this.rotatingCircle.enabled = ausrc.isPlaying;
        // Turns 220 degrees per second in the negative z direction, wrapped into 0..360, and is
        // shown only while the clip plays.
        this.rotatingCircle.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Repeat(this.rotatingCircle.transform.localEulerAngles.z - Time.deltaTime * 220f, 360f));
        // The panel stays hidden until it is wider than 276.
        this.panelTrans.gameObject.SetActive(panelW > 276);
        // Keeps the voice source at a fixed offset in the listener's local space, so it plays from
        // the same relative position wherever the listener moves.
        this.ausrc.transform.position = VFListener.listenerTransform.TransformPoint(new Vector3(5f, 8f, 3f));
    }
    void DoFade(float dt)
    {
        // Fades at 1.2 per second, about 0.83 s for a full sweep. Reaching the target while rising
        // calls RollNext, so each fade-in ends by starting nextTip; a fade-out does not.
        if(fadeTime < fadeTarget)
        {
            fadeTime += dt * 1.2f;
            if(fadeTime >= fadeTarget)
            {
                fadeTime = fadeTarget;
                RollNext();
            }
            SetVolume(fadeTime);
        }
        else
        if(fadeTime > fadeTarget)
        {
            fadeTime -= dt * 1.2f;
            if (fadeTime <= fadeTarget)
            {
                fadeTime = fadeTarget;
            }
            SetVolume(fadeTime);
        }
        else
        if(switchCountDown > 0)
        {
            switchCountDown -= dt * 2.0f;
            if(switchCountDown > 0.5)
            {
                SetVolume((switchCountDown - 0.5f) * 2f);
            }
            else
            {
                SetVolume(0f);
                StopAdvisorTip();
            }
            if (switchCountDown <= 0f)
            {
                RollNext();
                switchCountDown = 0f;
            }
        }
        // Fully faded out with a zero target, the component closes; this ends both FadeOutAndStop
        // and the maximum-time fade-out.
        if(fadeTime <= 0)
        {
            if (fadeTarget <= 0f)
            {
                _Close();
            }
        }
    }
    public void ForceUpdate()
    {
        // Repeats the parent choice from _OnOpen. The voice pauses while the game is paused and
        // resumes only when the tip is fully shown with no switch pending.
        RectTransform rectTransform = this.highParent.gameObject.activeInHierarchy ? this.highParent : this.lowParent;
        if(this.rectTrans.parent != rectTransform)
        {
            this.rectTrans.SetParent(rectTransform, false);
        }
        if(this.ausrc.clip != null)
        {
            if(this.ausrc.isPlaying && GameMain.isPaused)
            {
                this.ausrc.Pause();
            }
            else
            if(!this.ausrc.isPlaying && GameMain.isPaused == false && this.fadeTime == 1f && this.switchCountDown == 0)
            {
                this.ausrc.UnPause();
            }
        }
    }

    public void Determine()
    {
        // When closed, the queue front is served. When a tip is showing, the next one is served
        // only one second past the minimum time, for example after 7.5 s with start 6.5, and
        // RunAdvisorTip then starts a switch.
        if(!this.active)
        {
            this.Serve();
        }
        else
        if(this.playingTip != null && this.fadeTime == 1f && switchCountDown == 0f)
        {
            float start = playingTip.MinLength;
            if (this.playingTip.auclip != null)
            {
                float delta = playingTip.auclip.length + 0.5f - start;
                start += delta;
            }
            if(playTime > start + 1f)
            {
                this.Serve();
            }
        }
        return;
    }

    void Serve()
    {
        // Takes the front of requests, which RequestAdvisorTip keeps sorted, so the most urgent
        // tip is served first.
        if(requests.Count > 0)
        {
            int request = requests[0];
            requests.RemoveAt(0);
            RunAdvisorTip(request);
        }
        return;
    }
    public void RequestAdvisorTip(int id)
    {
        // Drops id 0, unknown ids, tips already seen, ids already queued and the tip currently on
        // screen.
        if (id == 0)
        {
            return;
        }
        AdvisorTipProto proto = LDB.advisorTips.Select(id);
        if (proto == null)
        {
            return;
        }
        int featureKey = 2000000 + id;
        if (GameMain.history.HasFeatureKey(featureKey))
        {
            return;
        }
        if (requests.Contains(id))
        {
            return;
        }
        if (playingTip != null && playingTip.ID == id)
        {
            return;
        }
        // Lower Priority values are more urgent. A tip runs at once if it beats the tip on screen,
        // or any tip when none is playing (threshold 10000); otherwise it is queued.
        int compPriority = playingTip == null ? 10000 : playingTip.Priority;
        if (proto.Priority < compPriority)
        {
            this.RunAdvisorTip(id);
            return;
        }
        // Inserts before the first queued tip with a strictly larger value, so equal priorities
        // keep arrival order. For queue priorities 2, 5, 5, 9, a new 5 lands at index 3, before
        // the 9.
        for (int j = 0; j < requests.Count; j++)
        {
            AdvisorTipProto proto2 = LDB.advisorTips.Select(requests[j]);
            if (proto2.Priority > proto.Priority)
            {
                requests.Insert(j, id);
                return;
            }
        }
        requests.Add(id);
    }
}
