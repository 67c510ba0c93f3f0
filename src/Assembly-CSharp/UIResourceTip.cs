/*
 * Shows floating item-gain labels pinned to world positions. Show reuses the newest label when it
 * has the same item and position. Otherwise it makes one from the resource prefab, first
 * destroying the oldest when eight exist. Each label follows its world point on screen through the
 * game camera, then leaves the static list and destroys itself when its time runs out or there is
 * no camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIResourceTip : MonoBehaviour
{
	public Vector3 position;

	public int itemId;

	public int amount;

	public float time;

	public Image iconImage;

	public Text nameText;

	public Text amountText;

	public static List<UIResourceTip> tips = new List<UIResourceTip>();

	public static void Show(Vector3 position, int itemId, int amount, float time)
	{
		UIResourceTip tip = null;
		if (UIResourceTip.tips.Count > 0)
		{
			UIResourceTip last = UIResourceTip.tips[UIResourceTip.tips.Count - 1];
			// Only the newest label is checked, so a repeat that arrives behind another tip gets a
			// new label.
			if (last.itemId == itemId && last.position == position)
			{
				tip = last;
			}
		}
		if (tip == null)
		{
			if (UIResourceTip.tips.Count >= 8)
			{
				UnityEngine.Object.Destroy(UIResourceTip.tips[0].gameObject);
				UIResourceTip.tips.RemoveAt(0);
			}
			tip = UnityEngine.Object.Instantiate(Resources.Load<UIResourceTip>("UI/UIResourceTip"), UIRoot.instance.uiGame.transform); // shown over the in-game UI
			tip.gameObject.SetActive(true);
			UIResourceTip.tips.Add(tip);
		}
		tip.position = position;
		tip.itemId = itemId;
		// A reused label's amount and time are replaced, not added to.
		tip.amount = amount;
		tip.time = time;
		ItemProto itemProto = LDB.items.Select(itemId);
		tip.iconImage.sprite = ((itemProto != null) ? itemProto.iconSprite : null);
		tip.nameText.text = ((itemProto != null) ? itemProto.name : string.Empty);
		tip.amountText.text = amount.ToString();
		// Called at once so the label is placed before its first frame; a time of 0 or less
		// removes it right away.
		tip.Update();
	}

	// At its place on screen for its time, then gone.
	private void Update()
	{
		this.time -= Time.deltaTime;
		if (this.time <= 0f || GameCamera.main == null)
		{
			UIResourceTip.tips.Remove(this);
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		Vector3 screen = GameCamera.main.WorldToScreenPoint(this.position);
		base.transform.position = new Vector3(screen.x, screen.y, 0f);
	}
}
