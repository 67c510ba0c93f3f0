/*
 * Shows a star's name, physical parameters and a list of resource rows, reusing row objects from a
 * pool. Assigning a different star returns every row to the pool and rebuilds the list from vein
 * types 1–14, each planet's ocean item and each gas giant's gases. Detail is hidden when the
 * universe observe level is below what that star needs. RefreshDynamicProperties runs after a
 * rebuild and every 30th frame, rewriting vein amounts and the observe-level tip row. The panel
 * height grows by 20 per row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIStarDetail : ManualBehaviour
{
	[SerializeField]
	private RectTransform rectTrans;

	[SerializeField]
	private UIResAmountEntry entryPrafab;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text typeText;

	[SerializeField]
	private RectTransform paramGroup;

	[SerializeField]
	private Text massValueText;

	[SerializeField]
	private Text spectrValueText;

	[SerializeField]
	private Text radiusValueText;

	[SerializeField]
	private Text luminoValueText;

	[SerializeField]
	private Text temperatureValueText;

	[SerializeField]
	private Text ageValueText;

	[SerializeField]
	private Sprite unknownResIcon;

	[NonSerialized]
	public List<UIResAmountEntry> pool;

	[NonSerialized]
	public List<UIResAmountEntry> entries;

	private UIResAmountEntry tipEntry;

	[SerializeField]
	private GameObject trslBg;

	[SerializeField]
	private GameObject imgBg;

	public void SetResCount(int count)
	{
		// For example, 5 rows give a height of 310 and place the parameter group at -190.
		rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, 210 + count * 20);
		paramGroup.anchoredPosition = new Vector2(paramGroup.anchoredPosition.x, -90 - count * 20);
	}

	private StarData _star
	{
		get;
		set;
	}

	public StarData star
	{
		get
		{
			return _star;
		}
		set
		{
			// Assigning the same star again skips the rebuild.
			if (value != _star)
			{
				_star = value;
				OnStarDataSet();
			}
		}
	}

	private void OnStarDataSet()
	{
		// Rows are blanked and parked in the pool before rebuilding, and the tip row reference is
		// dropped.
		for (int i = 0; i < entries.Count; i++)
		{
			UIResAmountEntry uIResAmountEntry = entries[i];
			uIResAmountEntry.SetEmpty();
			pool.Add(uIResAmountEntry);
		}
		entries.Clear();
		tipEntry = null;
		if (star == null)
		{
			return;
		}
		double num = (star.uPosition - GameMain.mainPlayer.uPosition).magnitude;
		// The level needed is 2 for the local star, 3 below the distance threshold and 4 beyond
		// it; flag says whether the history level reaches it.
		int num2 = ((star == GameMain.localStar) ? 2 : ((!(num < 14399999.99999999)) ? 4 : 3));
		bool flag = GameMain.history.universeObserveLevel >= num2;
		nameText.text = star.displayName;
		typeText.text = star.typeString;
		massValueText.text = star.mass.ToString("0.000") + " M    ";
		spectrValueText.text = star.spectr.ToString();
		radiusValueText.text = star.radius.ToString("0.00") + " R    ";
		double dysonLumino = star.dysonLumino;
		luminoValueText.text = dysonLumino.ToString("0.000") + " L    ";
		temperatureValueText.text = star.temperature.ToString("#,##0") + " K";
		if (Localization.isKMG)
		{
			ageValueText.text = (star.age * star.lifetime).ToString("#,##0 ") + "百万亿年".Translate();
		}
		else
		{
			ageValueText.text = (star.age * star.lifetime * 0.01f).ToString("#,##0.00 ") + "百万亿年".Translate();
		}
		int num3 = 0;
		// Vein ids 7 and above are skipped unless observed. Ids below 7 are listed whenever their
		// protos exist; higher ids appear only with a positive amount (loaded star) or positive
		// spot count (unloaded). refId ties the row to its vein id for refreshing.
		for (int j = 1; j < 15; j++)
		{
			int num4 = j;
			VeinProto veinProto = LDB.veins.Select(num4);
			ItemProto itemProto = (veinProto == null) ? null : LDB.items.Select(veinProto.MiningItem);
			if (!flag && j >= 7)
			{
				continue;
			}
			bool flag2 = ((star.loaded && star.GetResourceAmount(j) > 0) ? true : false) || (!star.loaded && star.GetResourceSpots(j) > 0);
			bool flag3 = flag2 || j < 7;
			if (veinProto == null || itemProto == null || !flag3)
			{
				continue;
			}
			UIResAmountEntry entry = GetEntry();
			entries.Add(entry);
			// Id 7 gets a per-second value template.
			entry.SetInfo(num3, itemProto.name, veinProto.iconSprite, veinProto.description, j >= 7, false, (j == 7) ? "         /s" : "                ");
			entry.refId = num4;
			num3++;
		}
		if (flag)
		{
			// This adds one ocean row per planet with a positive water item that has a proto;
			// planets sharing an item each get their own row.
			for (int k = 0; k < star.planetCount; k++)
			{
				int waterItemId = star.planets[k].waterItemId;
				Sprite sprite = null;
				string text = "无".Translate();
				if (waterItemId <= 0)
				{
					continue;
				}
				ItemProto itemProto ;
				if((itemProto = LDB.items.Select(waterItemId)) != null)
				{
					sprite = itemProto.iconSprite;
					text = itemProto.name;
					UIResAmountEntry entry2 = GetEntry();
					entries.Add(entry2);
					entry2.SetInfo(num3, text, sprite, itemProto.description, itemProto != null && waterItemId != 1000, false, string.Empty);
					entry2.valueString = "海洋".Translate();
					num3++;
				}
			}
		}
		// Gas rows are listed even when unobserved, shown as unknown with the placeholder icon.
		// For loaded stars, the speed is written with 2 decimals into the row's string builder.
		for (int l = 0; l < star.planetCount; l++)
		{
			PlanetData planetData = star.planets[l];
			if (planetData.type != EPlanetType.Gas || planetData.gasItems == null)
			{
				continue;
			}
			for (int m = 0; m < planetData.gasItems.Length; m++)
			{
				ItemProto itemProto2 = LDB.items.Select(planetData.gasItems[m]);
				if (itemProto2 == null)
				{
					continue;
				}
				UIResAmountEntry entry3 = GetEntry();
				entries.Add(entry3);
				if (flag)
				{
					entry3.SetInfo(num3, itemProto2.name, itemProto2.iconSprite, itemProto2.description, false, false, "        /s");
					if (star.loaded)
					{
						StringBuilderUtility.WritePositiveFloat(entry3.sb, 0, 7, planetData.gasSpeeds[m], 2);
						entry3.DisplayStringBuilder();
					}
					else
					{
						entry3.valueString = "探测到信号".Translate();
					}
				}
				else
				{
					entry3.SetInfo(num3, "未知".Translate(), unknownResIcon, string.Empty, false, false, "        /s");
					entry3.valueString = "未知".Translate();
				}
				entry3.SetObserved(flag);
				num3++;
			}
		}
		if (!flag)
		{
			// Unobserved stars get one extra blank row, which RefreshDynamicProperties fills with
			// the level required.
			UIResAmountEntry entry4 = GetEntry();
			entries.Add(entry4);
			entry4.SetInfo(num3, string.Empty, null, string.Empty, false, false, string.Empty);
			tipEntry = entry4;
			num3++;
		}
		SetResCount(num3);
		RefreshDynamicProperties();
	}

	public void RefreshDynamicProperties()
	{
		if (star == null)
		{
			return;
		}
		// The requirement is recomputed here because the player's distance changes between
		// refreshes.
		double num = (star.uPosition - GameMain.mainPlayer.uPosition).magnitude;
		int num2 = ((star == GameMain.localStar) ? 2 : ((!(num < 14399999.99999999)) ? 4 : 3));
		bool flag = GameMain.history.universeObserveLevel >= num2;
		foreach (UIResAmountEntry entry in entries)
		{
			// Rows with refId above 0 are handled as vein rows; the others keep what the build
			// wrote.
			if (entry.refId <= 0)
			{
				continue;
			}
			if (flag)
			{
				long num3 = (star.loaded ? star.GetResourceAmount(entry.refId) : star.GetResourceSpots(entry.refId));
				if (entry.refId == 7)
				{
					// Id 7 shows its amount times oilSpeedMultiplier with 2 decimals when loaded,
					// or only whether any was detected.
					double num4 = (double)num3 * (double)VeinData.oilSpeedMultiplier;
					if (star.loaded)
					{
						StringBuilderUtility.WritePositiveFloat(entry.sb, 0, 8, (float)num4, 2);
						entry.DisplayStringBuilder();
					}
					else
					{
						entry.valueString = ((num3 <= 0) ? "无" : "探测到信号").Translate();
					}
				}
				else if (star.loaded)
				{
					// Values below 1,000,000,000 are written comma-grouped; larger ones use the
					// KMG form.
					if (num3 < 1000000000)
					{
						StringBuilderUtility.WriteCommaULong(entry.sb, 0, 16, (ulong)num3, 1);
					}
					else
					{
						StringBuilderUtility.WriteKMG(entry.sb, 15, num3);
					}
					entry.DisplayStringBuilder();
				}
				else
				{
					entry.valueString = ((num3 <= 0) ? "无" : "探测到信号").Translate();
				}
				entry.SetObserved(observed: true);
				continue;
			}
			// When unobserved, every vein row reads as unknown, and ids above 7 also get an
			// override label and the unobserved style.
			entry.valueString = "未知".Translate();
			if (entry.refId > 7)
			{
				entry.overrideLabel = "未知珍奇信号".Translate();
			}
			if (entry.refId > 7)
			{
				entry.SetObserved(observed: false);
			}
			else
			{
				entry.SetObserved(observed: true);
			}
		}
		if (tipEntry != null)
		{
			if (!flag)
			{
				tipEntry.valueString = "宇宙探索等级".Translate() + num2.ToString();
			}
			else
			{
				tipEntry.valueString = string.Empty;
			}
			// Once observed, the blank tip row is left out of the height: 6 rows including it give
			// 5, so the height is 310.
			SetResCount(flag ? (entries.Count - 1) : entries.Count);
		}
	}

	private UIResAmountEntry GetEntry()
	{
		// The last pooled row is reused; otherwise the prefab is cloned under the prefab's own
		// parent.
		if (pool.Count > 0)
		{
			UIResAmountEntry result = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			return result;
		}
		UIResAmountEntry uIResAmountEntry = UnityEngine.Object.Instantiate(entryPrafab, entryPrafab.transform.parent);
		return uIResAmountEntry;
	}

	protected override void _OnCreate()
	{
		pool = new List<UIResAmountEntry>();
		entries = new List<UIResAmountEntry>();
	}

	protected override void _OnDestroy()
	{
		pool.Clear();
		pool = null;
		entries.Clear();
		entries = null;
	}

	protected override void _OnOpen()
	{
		// Opening without a star closes the panel again.
		if (star == null)
		{
			_Close();
		}
	}

	protected override void _OnClose()
	{
		// Going through the setter returns all rows to the pool.
		star = null;
	}

	protected override void _OnUpdate()
	{
		if (Time.frameCount % 30 == 0)
		{
			RefreshDynamicProperties();
		}
		// The background is chosen by view mode: one object for the star map, the other elsewhere.
		bool flag = UIGame.viewMode == EViewMode.Starmap;
		trslBg.gameObject.SetActive(!flag);
		imgBg.gameObject.SetActive(flag);
	}
}
