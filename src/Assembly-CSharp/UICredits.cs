/*
 * Plays a credits sequence in which credit pages, then thanks pages, are activated one at a time.
 * Each page calls PageEnd with its index when it finishes, which enables the next page. The canvas
 * fades in on open and fades out once the last page ends or Back is pressed. moveSpeed (0 to 4)
 * scales both the fade and, through the pages, their playback time; 0 pauses everything.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICredits : ManualBehaviour
{
	protected override bool _OnInit()
	{
		// Indices run across both arrays, with thanks pages numbered after the credit pages, which
		// PageEnd relies on. The first text position of each thanks page is also recorded so it
		// can be restored on close.
		for (int i = 0; i < this.pages.Length; i++)
		{
			this.pages[i].index = i;
		}
		for (int j = 0; j < this.thanksPages.Length; j++)
		{
			this.thanksPages[j].index = j + this.pages.Length;
			this.thanksPages[j].textsOriPos = this.thanksPages[j].texts[0].rectTransform.anchoredPosition;
		}
		return true;
	}

	protected override void _OnRegEvent()
	{
		this.backButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnBackButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		this.backButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnBackButtonClick));
	}

	protected override void _OnOpen()
	{
		this.keepOpen = true;
		this.canvas.alpha = 0f;
		// Only the first page is activated; the others are chained through PageEnd.
		this.pages[0].gameObject.SetActive(true);
	}

	protected override void _OnClose()
	{
		this.keepOpen = false;
		for (int i = 0; i < this.pages.Length; i++)
		{
			this.pages[i].gameObject.SetActive(false);
		}
		for (int j = 0; j < this.thanksPages.Length; j++)
		{
			this.thanksPages[j].ResetTextsPosition();
			this.thanksPages[j].gameObject.SetActive(false);
		}
		// A paused speed is reset to 1 so that the next opening is not frozen.
		if (this.moveSpeed == 0)
		{
			this.moveSpeed = 1;
		}
	}

	protected override void _OnUpdate()
	{
		if (this.keepOpen)
		{
			// At speed 0 the fade stops, which is why OnBackButtonClick closes directly while
			// paused.
			this.canvas.alpha += Time.deltaTime * 5f * (float)this.moveSpeed;
		}
		else
		{
			this.canvas.alpha -= Time.deltaTime * 5f * (float)this.moveSpeed;
		}
		// The Back button appears only after the first page has run for half a second of page
		// time.
		this.backButton.gameObject.SetActive(this.pages[0].time > 0.5f);
		if (!this.keepOpen && this.canvas.alpha <= 0f)
		{
			base._Close();
		}
	}

	private void OnBackButtonClick()
	{
		// While paused, the fade-out could never progress, so the panel closes at once and the
		// pause icon is restored.
		if (this.moveSpeed == 0)
		{
			base._Close();
			this.pauseBtImage.sprite = this.pauseSprite;
		}
		this.keepOpen = false;
	}

	public void PageEnd(int index)
	{
		// With 3 pages and 2 thanks pages, index 2 becomes 3 and activates thanks page 0. Index 4
		// becomes 5, which equals the total, so the fade-out starts.
		index++;
		if (index == this.pages.Length + this.thanksPages.Length)
		{
			this.keepOpen = false;
			return;
		}
		if (index < this.pages.Length)
		{
			this.pages[index].gameObject.SetActive(true);
			return;
		}
		this.thanksPages[index - this.pages.Length].gameObject.SetActive(true);
	}

	public void OnMinusButtonClick()
	{
		if (this.moveSpeed > 1)
		{
			this.moveSpeed--;
		}
	}

	public void OnPlusButtonClick()
	{
		// Speed steps stay within 1 to 4 and are ignored while paused at 0.
		if (this.moveSpeed >= 1 && this.moveSpeed < 4)
		{
			this.moveSpeed++;
		}
	}

	public void OnPauseButtonClick()
	{
		// The first click saves the current speed and stops; the next click restores the saved
		// speed.
		if (this.moveSpeed > 0)
		{
			this.pausingMoveSpeed = this.moveSpeed;
			this.moveSpeed = 0;
			this.pauseBtImage.sprite = this.continueSprite;
			return;
		}
		this.moveSpeed = this.pausingMoveSpeed;
		this.pauseBtImage.sprite = this.pauseSprite;
	}

	[SerializeField]
	private CanvasGroup canvas;

	[SerializeField]
	private UICreditsPage[] pages;

	[SerializeField]
	private UIThanksPage[] thanksPages;

	[SerializeField]
	private UnityEngine.UI.Button backButton;

	[SerializeField]
	private UnityEngine.UI.Image pauseBtImage;

	[SerializeField]
	private Sprite pauseSprite;

	[SerializeField]
	private Sprite continueSprite;

	private int pausingMoveSpeed;

	[NonSerialized]
	public int moveSpeed = 1;

	private bool keepOpen;
}
