/*
 * Drives one page of a credits sequence owned by a UICredits object. A special page fades its text
 * in and out over showTime through a material shader, while a normal page scrolls its first text
 * upward until it reaches moveLength. Either kind then deactivates itself and reports PageEnd with
 * its index. All timing is scaled by the owner's moveSpeed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIThanksPage : MonoBehaviour
{
    [SerializeField]
    private UICredits credits;
    [NonSerialized]
    public int index;
    public Text[] texts;
    private Material mat;
    [NonSerialized]
    public float time;
    [NonSerialized]
    public Vector2 textsOriPos;
    public bool isSpecial;
    [SerializeField]
    private float fadeTarget = 2f;
    [SerializeField]
    private float showTime = 6f;
    /// <summary>
    /// Glow multiplier sampled with time / showTime, so the curve's 0 to 1 range spans the whole
    /// page.
    /// </summary>
    [SerializeField]
    private AnimationCurve glowDuringShowTime = AnimationCurve.Constant(0.0f, 1f, 5f);
    [SerializeField]
    private float scrollSpeed = 1f;
    [SerializeField]
    private float moveLength = 2430f;

    /// <summary>
    /// Special pages copy the material of texts[0], others that of texts[1]; the copy is given to
    /// every text so shader edits stay off the shared asset.
    /// </summary>
    private void Awake()
    {
        if (this.texts.Length <= 0)
            return;
        int index = this.isSpecial ? 0 : 1;
        this.mat = UnityEngine.Object.Instantiate<Material>(this.texts[index].material);
        foreach (Graphic text in this.texts)
            text.material = this.mat;
    }

    private void OnEnable()
    {
        if (this.isSpecial)
        {
            this.time = 0.0f;
            this.mat.SetFloat("_AnimFade", -1f);
            this.mat.SetFloat("_Multiplier", 0.0f);
        }
        else
        {
            for (int index = 0; index < this.texts.Length; ++index)
            {
                // Fetches the material each text actually renders with, which is the one the fade
                // properties must be set on.
                this.mat = this.texts[index].GetModifiedMaterial(this.texts[index].material);
                this.mat.SetFloat("_AnimFade", -1f);
                this.mat.SetFloat("_Multiplier", 0.0f);
            }
        }
    }

    private void OnDisable()
    {
        if (!((UnityEngine.Object) this.mat != (UnityEngine.Object) null))
            return;
        this.mat.SetFloat("_AnimFade", -1f);
        this.mat.SetFloat("_Multiplier", 0.0f);
    }

    private void Update()
    {
        if (this.isSpecial)
        {
            // Ramps up after 0.8 time units and back down over the last half unit, at four times
            // the rate. Example: with showTime 6 and fadeTarget 2, time 1.0 gives min(0.2, 10) * 4
            // = 0.8, so _AnimFade = round((1.6 - 1) * 15) / 15 = 0.6.
            float fade = Mathf.Min((this.time - 0.8f) * 1f, (this.showTime - this.time) * 2f) * 4f;
            // Rounding to steps of 1/15 makes the fade advance in discrete steps.
            this.mat.SetFloat("_AnimFade", Mathf.Round((float) ((double) fade * (double) this.fadeTarget - 1.0) * 15f) / 15f);
            this.mat.SetFloat("_Multiplier", this.glowDuringShowTime.Evaluate(this.time / this.showTime));
            if ((double) this.time > (double) this.showTime)
            {
                this.gameObject.SetActive(false);
                this.credits.PageEnd(this.index);
            }
            // Time advances after the end check, so the page ends on the first frame whose time
            // exceeds showTime.
            this.time += Time.deltaTime * this.credits.moveSpeed;
        }
        else
        {
            for (int textIndex = 0; textIndex < this.texts.Length; ++textIndex)
            {
                // Normal pages force fully shown values every frame, overriding the reset from
                // OnEnable.
                this.mat = this.texts[textIndex].GetModifiedMaterial(this.texts[textIndex].material);
                this.mat.SetFloat("_AnimFade", 10f);
                this.mat.SetFloat("_Multiplier", 5f);
            }
            float step = Time.deltaTime * this.scrollSpeed * this.credits.moveSpeed;
            // The end check runs before the move, so the final frame still scrolls by one step.
            if ((double) this.texts[0].rectTransform.anchoredPosition.y >= (double) this.moveLength)
            {
                this.gameObject.SetActive(false);
                this.credits.PageEnd(this.index);
            }
            this.texts[0].rectTransform.anchoredPosition += new Vector2(0.0f, step);
        }
    }

    /// <summary>
    /// Restores the scroll start position, textsOriPos, which this class never sets itself.
    /// </summary>
    public void ResetTextsPosition() => this.texts[0].rectTransform.anchoredPosition = this.textsOriPos;
}
