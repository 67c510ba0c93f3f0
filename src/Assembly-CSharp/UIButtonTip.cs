/*
 * Creates and lays out a tooltip panel. Create instantiates the configured prefab under a parent
 * and hands it to SetTip. SetTip translates the title and subtext, anchors the panel at one of
 * nine points around the parent, and sizes it from the texts' preferred dimensions or from a given
 * width. It then moves the panel under one of UIRoot's tip containers. The panel is first parented
 * to the given transform so that the anchor and offset are applied relative to it, and the final
 * reparent keeps its world position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIButtonTip : MonoBehaviour
{
	public void SetTip(bool topLevel, string title, string subText, int corner, Vector2 offset, int width, Transform parent)
	{
		trans.SetParent(parent, true);
		if (title == null)
		{
			title = string.Empty;
		}
		if (subText == null)
		{
			subText = string.Empty;
		}
		if (!string.IsNullOrEmpty(title))
		{
			title = StringTranslate.Translate(title);
		}
		if (!string.IsNullOrEmpty(subText))
		{
			subText = StringTranslate.Translate(subText);
		}
		this.titleComp.text = title;
		this.subTextComp.text = subText;
		Vector2 vector;
		Vector2 pivot;
		// corner picks an anchor on the parent and a pivot on the opposite side of the tip, so the
		// tip sits just outside that point. Corners 1-3 are the bottom row, 4-6 the middle and 7-9
		// the top, each left to right; 5 and any other value center the tip. For example, corner 1
		// puts the tip's top-right at the parent's bottom-left, so it hangs below and to the left.
		switch (corner)
		{
		case 1:
			vector = new Vector2(0f, 0f);
			pivot = new Vector2(1f, 1f);
			break;
		case 2:
			vector = new Vector2(0.5f, 0f);
			pivot = new Vector2(0.5f, 1f);
			break;
		case 3:
			vector = new Vector2(1f, 0f);
			pivot = new Vector2(0f, 1f);
			break;
		case 4:
			vector = new Vector2(0f, 0.5f);
			pivot = new Vector2(1f, 0.5f);
			break;
		case 5:
			vector = new Vector2(0.5f, 0.5f);
			pivot = new Vector2(0.5f, 0.5f);
			break;
		case 6:
			vector = new Vector2(1f, 0.5f);
			pivot = new Vector2(0f, 0.5f);
			break;
		case 7:
			vector = new Vector2(0f, 1f);
			pivot = new Vector2(1f, 0f);
			break;
		case 8:
			vector = new Vector2(0.5f, 1f);
			pivot = new Vector2(0.5f, 0f);
			break;
		case 9:
			vector = new Vector2(1f, 1f);
			pivot = new Vector2(0f, 0f);
			break;
		default:
			vector = new Vector2(0.5f, 0.5f);
			pivot = new Vector2(0.5f, 0.5f);
			break;
		}
		this.trans.anchorMin = (this.trans.anchorMax = vector);
		this.trans.pivot = pivot;
		this.trans.anchoredPosition = offset;
		// With no width given, the width is the wider of the title and subtext, each rounded down
		// to an even pixel count. The height is the even-rounded subtext height plus 18, or just
		// 18 if the subtext has no width. For example, a title of 101.5, a subtext of 87 and a
		// height of 40 give 100 and 40, so the size is (126, 78). The height is then read again
		// after this first resize and the size is set once more.
		if (width <= 0)
		{
			int num = (int)( titleComp.preferredWidth / 2f)*2;
			int num2 = (int)( subTextComp.preferredWidth / 2f)*2;
			int num3 = (int)( subTextComp.preferredHeight / 2f)*2;
			if (num2 == 0)
			{
				num3 = 0;
			}
			width = Math.Max(num, num2);
			int num4 = num3 + 18;
			this.trans.sizeDelta = new Vector2((float)(width + 24 + 2), (float)(num4 + 20));
			num3 = (int)( subTextComp.preferredHeight / 2f) * 2;
			if (num2 == 0)
			{
				num3 = 0;
			}
			num4 = num3 + 18;
			this.trans.sizeDelta = new Vector2((float)(width + 24 + 2), (float)(num4 + 20));
		}
		else
		{
			// A given width is rounded down to even (201 becomes 200) but is never narrower than
			// the title. The horizontal padding here is 24 rather than 26.
			width = width / 2 * 2;
			int num5 = (int)( titleComp.preferredWidth/2f) * 2;
			int num6 = (int)( subTextComp.preferredWidth/2f) * 2;
			width = Math.Max(num5, width);
			this.trans.sizeDelta = new Vector2((float)(width + 24), this.trans.sizeDelta.y);
			int num7 = (int)( subTextComp.preferredHeight/2f) * 2;
			if (num6 == 0)
			{
				num7 = 0;
			}
			int num8 = num7 + 18;
			this.trans.sizeDelta = new Vector2((float)(width + 24), (float)(num8 + 20));
		}
		// A tip with no subtext shows its title in grey.
		if (string.IsNullOrEmpty(subText))
		{
			this.titleComp.color = new Color32(150, 150, 150, byte.MaxValue);
		}
		// Moves the tip to the top-level or normal tip layer, keeping its world position. It then
		// truncates the anchored position to whole units and resets the scale to one.
		RectTransform parent2 = topLevel ? UIRoot.instance.buttonTopTipTransform : UIRoot.instance.buttonTipTransform;
		trans.SetParent(parent2, true);
		this.trans.anchoredPosition = new Vector2((int)this.trans.anchoredPosition.x, (float)((int)this.trans.anchoredPosition.y));
		this.trans.localScale = new Vector3(1f, 1f, 1f);
	}

	public static UIButtonTip Create(bool topLevel, string title, string subText, int corner, Vector2 offset, int width, Transform parent)
	{
		// The instance is created under parent, and SetTip reparents it again as described there.
		UIButtonTip uibuttonTip = UnityEngine.Object.Instantiate<UIButtonTip>(Configs.builtin.uiButtonTipPrefab, parent);
		uibuttonTip.SetTip(topLevel, title, subText, corner, offset, width, parent);
		return uibuttonTip;
	}

	[SerializeField]private Text titleComp;

	[SerializeField]private Text subTextComp;

	[SerializeField]private RectTransform trans;
}
