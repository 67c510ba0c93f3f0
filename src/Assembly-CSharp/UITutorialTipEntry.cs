/*
 * A tutorial tip row. SetTutorialId fills its text and colour and opens it. Each update slides its
 * x toward 0 and snaps the position to whole pixels. The close button closes the row, and closing
 * hands it back to the game's tutorial tip list for reuse. Clicking the row asks the tutorial
 * manager to suggest its tutorial.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialTipEntry : ManualBehaviour
{
	protected override void _OnCreate()
	{
		this.rectTrans = (base.transform as RectTransform);
		if (this.closeButton != null)
		{
			this.closeButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnCloseClick));
		}
		if (this.entryButton != null)
		{
			this.entryButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClick));
		}
	}

	protected override void _OnClose()
	{
		if (UIRoot.instance != null && UIRoot.instance.uiGame != null && UIRoot.instance.uiGame.tutorialTip != null)
		{
			UIRoot.instance.uiGame.tutorialTip.RecycleTip(this);
		}
	}

	protected override void _OnUpdate()
	{
		// Lerp.Tween moves x toward 0 on every update, so a tip placed at a nonzero x slides into
		// place.
		this.x = Lerp.Tween(this.x, 0f, 12f);
		this.RefreshPos();
	}

	public void SetTutorialId(int _tutorialId, int _functionId, int color, ref string overrideText)
	{
		this.tutorialId = _tutorialId;
		this.functionId = _functionId;
		if (this.text != null)
		{
			TutorialProto tutorialProto = LDB.tutorial.Select(_tutorialId);
			// A non-empty override text wins over the prototype name and is translated; a missing
			// prototype leaves the text empty.
			if (!string.IsNullOrEmpty(overrideText))
			{
				this.text.text = overrideText.Translate();
			}
			else
			{
				this.text.text = ((tutorialProto != null) ? tutorialProto.name : string.Empty);
			}
		}
		// An index outside the colour table keeps the current background colour.
		if (this.bgImage != null && this.colors != null && color >= 0 && color < this.colors.Length)
		{
			this.bgImage.color = this.colors[color];
		}
		this._Open();
	}

	public void RefreshPos()
	{
		if (this.rectTrans == null)
		{
			this.rectTrans = (base.transform as RectTransform);
		}
		if (this.rectTrans != null)
		{
			// Rounds by adding 0.5 and truncating, so x 3.6 gives 4; y is measured downward, so y
			// 40.2 places the row at -40.
			this.rectTrans.anchoredPosition = new Vector2((float)((int)(this.x + 0.5f)), (float)(-(float)((int)(this.y + 0.5f))));
		}
	}

	public void OnCloseClick()
	{
		this._Close();
	}

	public void OnClick()
	{
		UITutorialManager manager = UIRoot.instance.uiGame.tutorialManager;
		if (this.tutorialId < manager.tutorials.Length && manager.tutorials[this.tutorialId] != null) // only a tip with a step tutorial suggests one
		{
			manager.SuggestTutorial(this.tutorialId);
		}
	}

	public int tutorialId;

	public int functionId;

	public float x;

	public float y;

	public Text text;

	public Image bgImage;

	public Color[] colors;

	public Button closeButton;

	public Button entryButton;

	private RectTransform rectTrans;
}
