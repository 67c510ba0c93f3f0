/*
 * One row of the mecha lab panel. It shows an item's icon, its stored points as whole units plus a
 * fill for the fraction, and, when the current tech uses the item, the amount still needed.
 * SetItem binds an item id, and id 0 hides the row. Refresh runs every frame: it recomputes text
 * and colour, and destroys the row's own GameObject once the row holds no points and is not kept
 * for the current tech. The owning panel detects that through Unity's null check. Update eases the
 * row toward the yTarget the panel assigns.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMechaLabItem : MonoBehaviour
{
	private void Awake()
	{
		this.iconTip.onClick += this.OnItemIconClick;
	}

	public void SetItem(int id)
	{
		if (id == 0)
		{
			this.itemId = id;
			this.iconImage.sprite = null;
			this.countText.text = string.Empty;
			this.iconTip.tips.itemId = 0;
			this.iconTip.data = 0;
			base.gameObject.SetActive(false);
			this.Refresh();
			return;
		}
		// The icon and tip are rebuilt only when the id changes, but the counts are refreshed on
		// every call.
		if (this.itemId != id)
		{
			base.gameObject.SetActive(true);
			this.itemId = id;
			this.iconTip.tips.itemId = id;
			this.iconTip.data = id;
			ItemProto itemProto = LDB.items.Select(id);
			this.iconImage.sprite = ((itemProto != null) ? itemProto.iconSprite : null);
			this.countText.text = string.Empty;
		}
		this.Refresh();
	}

	private void Refresh()
	{
		if (this.itemId != 0 && GameMain.mainPlayer != null)
		{
			int count = GameMain.mainPlayer.mecha.lab.itemPoints.GetCount(this.itemId);
			// 3600 points make one unit; for example, a count of 9000 shows "2" with a fill of
			// 9000/3600 - 2 = 0.5.
			int num = count / 3600;
			float num2 = 0.00027777778f * (float)count - (float)num;
			this.percentImage.fillAmount = num2;
			this.countText.text = num.ToString();
			TechProto techProto = LDB.techs.Select(GameMain.history.currentTech);
			int num3 = -1;
			if (techProto != null)
			{
				TechState techState = GameMain.history.TechState(techProto.ID);
				num3 = -1;
				for (int i = 0; i < techProto.Items.Length; i++)
				{
					if (techProto.Items[i] == this.itemId)
					{
						num3 = i;
						break;
					}
				}
				if (num3 >= 0)
				{
					// Points still needed = points per hash × remaining hashes. For example,
					// ItemPoints 3600 with 100 needed and 40 uploaded gives 216000, shown as "/
					// 60".
					long num4 = techProto.ItemPoints[num3] * (long)(techState.hashNeeded - techState.hashUploaded);
					if (num4 > 0L)
					{
						int num5 = (int)(num4 / 3600L);
						this.countText.text = num.ToString() + " / " + num5.ToString();
						// The text turns to the warning colour when the lab holds fewer points
						// than the remaining research needs.
						if (num4 > (long)count)
						{
							this.countText.color = this.warningColor;
						}
						else
						{
							this.countText.color = this.normalColor;
						}
					}
				}
				else
				{
					this.countText.color = this.normalColor;
				}
			}
			else
			{
				this.countText.color = this.normalColor;
			}
			// With auto-manage off, being required by the current tech no longer keeps an empty
			// row alive.
			if (!GameMain.history.autoManageLabItems)
			{
				num3 = -1;
			}
			if (count <= 0 && num3 == -1)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
		}
		else
		{
			// With no item or no player, the row removes itself.
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void Update()
	{
		this.Refresh();
		this.y = Lerp.Tween(this.y, this.yTarget, 15f);
		// Y is rounded so the row lands on whole units while it eases into place.
		this.trans.anchoredPosition = new Vector2(this.trans.anchoredPosition.x, Mathf.Round(this.y));
	}

	private void OnItemIconClick(int obj)
	{
		if (obj > 0)
		{
			// A second click on the same item within 0.33 of game time counts as a double click.
			if (obj == this.dblClickObj && GameMain.gameTime - this.dblClickTime < 0.33000001311302185)
			{
				this.dblClickObj = 0;
				this.dblClickTime = 0.0;
				// For an unlocked item the replicate view opens on it; otherwise a popup names the
				// item and says it is not yet unlocked.
				if (GameMain.history.ItemUnlocked(obj))
				{
					UIRoot.instance.uiGame.FocusOnReplicate(obj);
				}
				else
				{
					ItemProto itemProto = LDB.items.Select(obj);
					if (itemProto != null)
					{
						UIRealtimeTip.Popup(itemProto.name + StringTranslate.Translate("尚未解锁"), true, 0);
					}
				}
			}
			this.dblClickObj = obj;
			this.dblClickTime = GameMain.gameTime;
		}
	}

	[SerializeField]
	private RectTransform trans;

	[SerializeField]
	private Image iconImage;

	[SerializeField]
	private Text countText;

	[SerializeField]
	private UIButton iconTip;

	[SerializeField]
	private Image percentImage;

	[SerializeField]
	private Color warningColor;

	[SerializeField]
	private Color normalColor;

	[NonSerialized]
	public float yTarget;

	private float y;

	[NonSerialized]
	public int itemId;

	private double dblClickTime;

	private int dblClickObj;
}
