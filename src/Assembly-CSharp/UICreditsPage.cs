/*
 * Plays one credits page. The image and texts fade in starting 0.8 seconds into the page and fade
 * out toward showTime, while a curve drives the text glow. When the time is up, the page disables
 * itself and reports its index to UICredits. Page time advances by credits.moveSpeed per second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICreditsPage : MonoBehaviour
{
	private void Awake()
	{
		if (this.texts.Length > 0)
		{
			// All texts share one copied material, so shader values set here affect only this
			// page's texts.
			this.mat = UnityEngine.Object.Instantiate<Material>(this.texts[0].material);
			foreach (Text text in this.texts)
			{
				text.material = this.mat;
			}
		}
	}

	private void OnEnable()
	{
		this.time = 0f;
		// The image height follows the texture's aspect ratio, rounded to an even number. For
		// example, a 1920x1080 texture in an 800-wide rect gives 225 rounded and doubled, so 450.
		float num = (float)this.rawImage.texture.width / (float)this.rawImage.texture.height;
		Rect rect = this.rawImage.rectTransform.rect;
		float height = Mathf.Round(rect.width / num * 0.5f) * 2f;
		this.rawImage.rectTransform.sizeDelta = new Vector2(this.rawImage.rectTransform.sizeDelta.x, height);
		this.rawImage.color = new Color(1f, 1f, 1f, 0f);
		this.mat.SetFloat("_AnimFade", -1f);
		this.mat.SetFloat("_Multiplier", 0f);
	}

	private void OnDisable()
	{
		if (this.mat != null)
		{
			this.mat.SetFloat("_AnimFade", -1f);
			this.mat.SetFloat("_Multiplier", 0f);
			this.rawImage.color = new Color(1f, 1f, 1f, 0f);
		}
	}

	private void Update()
	{
		// a rises at 1 per second from 0.8 and falls at 2 per second toward showTime. With
		// showTime 6, a reaches 1 at 1.8, stays at or above 1 until 5.5, and reaches 0 at 6.
		float a = Mathf.Min((this.time - 0.8f) * 1f, (this.showTime - this.time) * 2f);
		this.rawImage.color = new Color(1f, 1f, 1f, Mathf.Clamp01(a));
		// Uses the unclamped a, quantized to steps of 1/15, so the value keeps rising past
		// fadeTarget - 1 in the middle of the page.
		this.mat.SetFloat("_AnimFade", Mathf.Round((a * this.fadeTarget - 1f) * 15f) / 15f);
		this.mat.SetFloat("_Multiplier", this.glowDuringShowTime.Evaluate(this.time / this.showTime));
		// The page deactivates itself before reporting, so PageEnd can activate the next page.
		if (this.time > this.showTime)
		{
			base.gameObject.SetActive(false);
			this.credits.PageEnd(this.index);
		}
		this.time += Time.deltaTime * (float)this.credits.moveSpeed;
	}

	[SerializeField]
	private UICredits credits;

	[NonSerialized]
	public int index;

	[SerializeField]
	private RawImage rawImage;

	[SerializeField]
	private Text[] texts;

	private Material mat;

	[NonSerialized]
	public float time;

	[SerializeField]
	private float fadeTarget = 2f;

	[SerializeField]
	private float showTime = 6f;

	[SerializeField]
	private AnimationCurve glowDuringShowTime = AnimationCurve.Constant(0f, 1f, 5f);
}
