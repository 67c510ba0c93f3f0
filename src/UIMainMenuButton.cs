/*
 * Animates a main-menu button's hover and press feedback. The pointer callbacks and focus loss set
 * two flags. Update eases a bar, a background and the text scale toward the targets those flags
 * pick, and OnEnable snaps everything back to the resting values.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMainMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField]
	private Button button;

	[SerializeField]
	private Image selectBg;

	[SerializeField]
	private Image selectBar;

	[SerializeField]
	private Text text;

	private bool isPointerEnter;

	private bool isPointerDown;

	/// <summary>
	/// Resets the flags and visuals to their resting targets: bar invisible at x -20 with height
	/// 30, background invisible with width 0, text scale 0.6. A re-enabled button starts from rest
	/// instead of easing down from an old hover.
	/// </summary>
	private void OnEnable()
	{
		isPointerEnter = false;
		isPointerDown = false;
		Color color = selectBar.color;
		color.a = 0f;
		selectBar.color = color;
		Vector2 anchoredPosition = selectBar.rectTransform.anchoredPosition;
		Vector2 sizeDelta = selectBar.rectTransform.sizeDelta;
		anchoredPosition.x = -20f;
		sizeDelta.y = 30f;
		selectBar.rectTransform.anchoredPosition = anchoredPosition;
		selectBar.rectTransform.sizeDelta = sizeDelta;
		Color color2 = selectBg.color;
		color2.a = 0f;
		selectBg.color = color2;
		Vector2 sizeDelta2 = selectBg.rectTransform.sizeDelta;
		sizeDelta2.x = 0f;
		selectBg.rectTransform.sizeDelta = sizeDelta2;
		float x = text.rectTransform.localScale.x;
		x = 0.6f;
		text.rectTransform.localScale = new Vector3(x, x, x);
	}

	private void Update()
	{
		// A non-interactable button clears both flags, so its visuals ease back to rest, and its
		// text alpha drops to 0.05.
		if (!button.interactable)
		{
			isPointerEnter = false;
			isPointerDown = false;
			text.color = new Color(1f, 1f, 1f, 0.05f);
		}
		else
		{
			text.color = new Color(1f, 1f, 1f, 1f);
		}
		Color color = selectBar.color;
		// Targets while hovered: bar alpha 1, x -3, height 46; background alpha 0.08, width 250.
		// Otherwise the values from OnEnable.
		color.a = Lerp.Tween(color.a, isPointerEnter ? 1f : 0f, 15f);
		selectBar.color = color;
		Vector2 anchoredPosition = selectBar.rectTransform.anchoredPosition;
		Vector2 sizeDelta = selectBar.rectTransform.sizeDelta;
		anchoredPosition.x = Lerp.Tween(anchoredPosition.x, isPointerEnter ? (-3) : (-20), 15f);
		sizeDelta.y = Lerp.Tween(sizeDelta.y, isPointerEnter ? 46f : 30f, 15f);
		selectBar.rectTransform.anchoredPosition = anchoredPosition;
		selectBar.rectTransform.sizeDelta = sizeDelta;
		Color color2 = selectBg.color;
		color2.a = Lerp.Tween(color2.a, isPointerEnter ? 0.08f : 0f, 10f);
		selectBg.color = color2;
		Vector2 sizeDelta2 = selectBg.rectTransform.sizeDelta;
		sizeDelta2.x = Lerp.Tween(sizeDelta2.x, isPointerEnter ? 250f : 0f, 10f);
		selectBg.rectTransform.sizeDelta = sizeDelta2;
		float x = text.rectTransform.localScale.x;
		// Text scale targets are 0.6 at rest, 0.7 hovered and 0.65 hovered while pressed. The
		// press has no effect unless the pointer is also over the button.
		x = Lerp.Tween(x, isPointerEnter ? (isPointerDown ? 0.65f : 0.7f) : 0.6f, 30f);
		text.rectTransform.localScale = new Vector3(x, x, x);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		isPointerEnter = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		isPointerEnter = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		isPointerDown = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		isPointerDown = false;
	}

	/// <summary>
	/// Losing focus clears both flags, so the button eases back to rest.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			isPointerDown = false;
			isPointerEnter = false;
		}
	}
}
