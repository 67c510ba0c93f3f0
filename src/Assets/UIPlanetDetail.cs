using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail panel for one planet: lists resource rows and orbit figures. Rows are pooled, and rebuilt
/// only when a different planet is assigned.
/// </summary>
public class UIPlanetDetail : ManualBehaviour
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
    private Text orbitRadiusValueText;
    [SerializeField]
    private Text orbitRadiusValueTextEx;
    [SerializeField]
    private Text orbitPeriodValueText;
    [SerializeField]
    private Text rotationPeriodValueText;
    [SerializeField]
    private Text inclinationValueText;
    [SerializeField]
    private Text obliquityValueText;
    [SerializeField]
    private Sprite sprite6;
    [SerializeField]
    private Sprite sprite8;
    [SerializeField]
    private Sprite sprite9;
    [SerializeField]
    private Sprite unknownResIcon;
    [SerializeField]
    private GameObject trslBg;
    [SerializeField]
    private GameObject imgBg;

    [NonSerialized]
    public List<UIResAmountEntry> pool;
    [NonSerialized]
    public List<UIResAmountEntry> entries;
    
    private UIResAmountEntry tipEntry;

    /// <summary>
    /// Height grows 20 per row, matching the 20-unit spacing of UIResAmountEntry.SetIndex. With 10
    /// rows the panel is 390 tall and the parameter group sits at -290.
    /// </summary>
    public void SetResCount(int count)
    {
        this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, (float)(190 + count * 20));
        this.paramGroup.anchoredPosition = new Vector2(this.paramGroup.anchoredPosition.x, (float)(-90 - count * 20));
    }

    private PlanetData _planet;
    public PlanetData planet
    {
        get
        {
            return this._planet;
        }
        set
        {
            // Assigning the same planet again does nothing. Values that change over time are
            // refreshed by RefreshDynamicProperties instead.
            if (value != this._planet)
            {
                this._planet = value;
                this.OnPlanetDataSet();
            }
        }
    }

    /// <summary>
    /// Every current row goes back to the pool before the list is rebuilt. Assigning null only
    /// empties the panel.
    /// </summary>
    private void OnPlanetDataSet()
    {
        for (int i = 0; i < this.entries.Count; i++)
        {
            UIResAmountEntry uiresAmountEntry = this.entries[i];
            uiresAmountEntry.SetEmpty();
            this.pool.Add(uiresAmountEntry);
        }
        this.entries.Clear();
        this.tipEntry = null;
        if (this.planet != null)
        {
            // The local planet needs observe level 1, any other planet level 2. The same number is
            // shown on the tip row.
            int requirePlanetId = this.planet == GameMain.localPlanet ? 1 : 2;
            bool isObserved = GameMain.history.universeObserveLevel >= requirePlanetId;
            this.nameText.text = this.planet.displayName;
            string str = string.Empty;
            str = "<color=\"#FD965EC0\">" + this.planet.singularityString + "</color>";
            this.typeText.text = string.Format("{0} {1}", this.planet.typeString, str);
            this.orbitRadiusValueText.text = this.planet.orbitRadius.ToString("0.00#") + " AU";
            this.orbitRadiusValueTextEx.text = this.planet.orbitAround == 0 ? StringTranslate.Translate("环绕恒星") : (StringTranslate.Translate("环绕空格") + NameGen.roman[this.planet.orbitAround] + StringTranslate.Translate("号星"));
            this.orbitPeriodValueText.text = this.planet.orbitalPeriod.ToString("#,##0") + StringTranslate.Translate("空格秒");
            this.rotationPeriodValueText.text = this.planet.rotationPeriod.ToString("#,##0") + StringTranslate.Translate("空格秒");
            // Degrees and minutes come from the absolute value, and the sign is put back on the
            // degrees only so the minutes stay positive. For example, -12.5 becomes "-12° 30′".
            float num = Mathf.Abs(this.planet.orbitInclination);
            int num2 = (int)num;
            int num3 = (int)((num - num2) * 60f);
            if (this.planet.orbitInclination < 0f)
            {
                num2 = -num2;
            }
            float num4 = Mathf.Abs(this.planet.obliquity);
            int num5 = (int)num4;
            int num6 = (int)((num4 - num5) * 60f);
            if (this.planet.obliquity < 0f)
            {
                num5 = -num5;
            }
            this.inclinationValueText.text = string.Format("{0}° {1}′", num2, num3);
            this.obliquityValueText.text = string.Format("{0}° {1}′", num5, num6);
            int num7 = 0;
            // Non-gas row order: veins 1 to 6 always, then ocean, buildable area, wind, light,
            // then veins 7 to 14 only when present, then the optional tip row. num7 is both the
            // row index and the row count.
            if (this.planet.type != EPlanetType.Gas)
            {
                for (int i = 0; i < 6; i++)
                {
                    int num8 = i + 1;
                    VeinProto veinProto = LDB.veins.Select(num8);
                    ItemProto itemProto = (veinProto == null) ? null : LDB.items.Select(veinProto.MiningItem);
                    if (veinProto != null && itemProto != null)
                    {
                        UIResAmountEntry entry = this.GetEntry();
                        this.entries.Add(entry);
                        entry.SetInfo(num7, itemProto.name, veinProto.iconSprite, veinProto.description, false, false, "                ");
                        // refId marks vein rows. RefreshDynamicProperties fills values only for
                        // rows with refId > 0, so non-vein rows must keep 0.
                        entry.refId = num8;
                        num7++;
                    }
                }
                int waterItemId = planet.waterItemId;
                Sprite waterIcon = null;
                string waterStr = StringTranslate.Translate("无");
                // Negative ids pick a text label, -1 one and any other negative id another. The
                // label is replaced below if the item lookup returns a proto.
                if (waterItemId < 0)
                {
                    if (waterItemId == -1)
                    {
                        waterStr = StringTranslate.Translate("熔岩");
                    }
                    else
                    {
                        waterStr = StringTranslate.Translate("未知");
                    }
                }
                ItemProto waterProto = LDB.items.Select(waterItemId);
                if (waterProto != null)
                {
                    waterIcon = waterProto.iconSprite;
                    waterStr = waterProto.name;
                }
                UIResAmountEntry entry2 = this.GetEntry();
                this.entries.Add(entry2);
                entry2.SetInfo(num7, StringTranslate.Translate("海洋类型"), waterIcon, waterProto == null ? string.Empty : waterProto.description, false, waterProto != null && waterItemId != 1000, string.Empty);
                entry2.valueString = waterStr;
                num7++;
                UIResAmountEntry entry3 = this.GetEntry();
                this.entries.Add(entry3);
                entry3.SetInfo(num7, StringTranslate.Translate("适建区域"), this.sprite6, string.Empty, false, false, "      %");
                // Land percent is computed lazily, only on first display after it is marked dirty.
                if (planet.landPercentDirty)
                {
                    PlanetAlgorithm.CalcLandPercent(planet);
                    planet.landPercentDirty = false;
                }
                // Writes 5 characters into the 7-character template, leaving the "%" in place.
                StringBuilderUtility.WritePositiveFloat(entry3.sb, 0, 5, planet.landPercent * 100f, 1, ' ');
                entry3.DisplayStringBuilder();
                num7++;
                UIResAmountEntry entry4 = this.GetEntry();
                this.entries.Add(entry4);
                entry4.SetInfo(num7, StringTranslate.Translate("风能利用率"), this.sprite8, string.Empty, false, planet.windStrength > 1.499f, "    %");
                // Adding 0.4999 rounds to the nearest percent, so 1.236 becomes 124. Values above
                // 1.499 (about 150%) are highlighted.
                StringBuilderUtility.WriteUInt(entry4.sb, 0, 3, (uint)(planet.windStrength * 100f + 0.4999f), 1, ' ');
                entry4.DisplayStringBuilder();
                num7++;
                UIResAmountEntry entry5 = this.GetEntry();
                this.entries.Add(entry5);
                entry5.SetInfo(num7, StringTranslate.Translate("光能利用率"), this.sprite9, string.Empty, false, planet.luminosity > 1.499f, "    %");
                StringBuilderUtility.WriteUInt(entry5.sb, 0, 3, (uint)(planet.luminosity * 100f + 0.4999f), 1, ' ');
                entry5.DisplayStringBuilder();
                num7++;
                for (int k = 7; k < 15; k++)
                {
                    int num9 = k;
                    VeinProto veinProto2 = LDB.veins.Select(num9);
                    ItemProto itemProto2 = (veinProto2 == null) ? null : LDB.items.Select(veinProto2.MiningItem);
                    // veinAmounts is indexed up to 14, so the array must hold at least 15 entries.
                    // Rare veins with no amount get no row.
                    if (veinProto2 != null && itemProto2 != null && planet.veinAmounts[num9] > 0L)
                    {
                        UIResAmountEntry entry6 = this.GetEntry();
                        this.entries.Add(entry6);
                        // Only vein 7 gets a "/s" template, because its value is written as a rate
                        // in RefreshDynamicProperties.
                        entry6.SetInfo(num7, itemProto2.name, veinProto2.iconSprite, veinProto2.description, true, false, (k == 7) ? "         /s" : "                ");
                        entry6.refId = num9;
                        num7++;
                    }
                }
                // The tip row is added only when unobserved at build time. Its text is set in
                // RefreshDynamicProperties.
                if (!isObserved)
                {
                    UIResAmountEntry entry7 = this.GetEntry();
                    this.entries.Add(entry7);
                    entry7.SetInfo(num7, string.Empty, null, string.Empty, false, false, string.Empty);
                    this.tipEntry = entry7;
                    num7++;
                }
            }
            else
            {
                for (int l = 0; l < planet.gasItems.Length; l++)
                {
                    ItemProto itemProto3 = LDB.items.Select(planet.gasItems[l]);
                    if (itemProto3 != null)
                    {
                        UIResAmountEntry entry8 = this.GetEntry();
                        this.entries.Add(entry8);
                        // Gas rows are filled once here, because they have refId 0 and are skipped
                        // by RefreshDynamicProperties.
                        if (isObserved)
                        {
                            entry8.SetInfo(num7, StringTranslate.Translate("可采集") + itemProto3.name, itemProto3.iconSprite, StringTranslate.Translate("环绕行星手动采集"), false, false, "        /s");
                            // Writes 7 characters into the template ahead of "/s", with 2
                            // decimals.
                            StringBuilderUtility.WritePositiveFloat(entry8.sb, 0, 7, planet.gasSpeeds[l], 2, ' ');
                            entry8.DisplayStringBuilder();
                        }
                        else
                        {
                            entry8.SetInfo(num7, StringTranslate.Translate("未知"), this.unknownResIcon, StringTranslate.Translate("环绕行星手动采集"), false, false, "        /s");
                            entry8.valueString = StringTranslate.Translate("未知");
                        }
                        entry8.SetObserved(isObserved);
                        num7++;
                    }
                }
            }
            this.SetResCount(num7);
            this.RefreshDynamicProperties();
        }
    }

    /// <summary>
    /// Rewrites vein values and the tip row for the current observe level. It is called after a
    /// rebuild and every 30 frames.
    /// </summary>
    public void RefreshDynamicProperties()
    {
        if (this.planet != null)
        {
            int requirePlanetId = this.planet == GameMain.localPlanet ? 1 : 2;
            bool isObserved = GameMain.history.universeObserveLevel >= requirePlanetId;
            foreach (UIResAmountEntry uiresAmountEntry in this.entries)
            {
                if (uiresAmountEntry.refId > 0)
                {
                    if (isObserved)
                    {
                        if (uiresAmountEntry.refId == 7)
                        {
                            // Vein 7 is shown as a rate: amount times VeinData.oilSpeedMultiplier,
                            // 2 decimals, 8 characters wide.
                            double num = planet.veinAmounts[uiresAmountEntry.refId] * VeinData.oilSpeedMultiplier;
                            StringBuilderUtility.WritePositiveFloat(uiresAmountEntry.sb, 0, 8, (float)num, 2, ' ');
                        }
                        else
                        {
                            long amount = planet.veinAmounts[uiresAmountEntry.refId];
                            // Amounts below 1,000,000,000 are written in full with commas across
                            // 16 characters. Larger ones use the shorter KMG form.
                            if (amount < 1000000000L)
                            {
                                StringBuilderUtility.WriteCommaULong(uiresAmountEntry.sb, 0, 16, (ulong)amount, 1, ' ');
                            }
                            else
                            {
                                StringBuilderUtility.WriteKMG(uiresAmountEntry.sb, 15, amount, false);
                            }
                        }
                        uiresAmountEntry.DisplayStringBuilder();
                        uiresAmountEntry.SetObserved(true);
                    }
                    else
                    {
                        uiresAmountEntry.valueString = StringTranslate.Translate("未知");
                        // When unobserved, veins above 7 also get their label replaced and their
                        // icon hidden. Veins 1 to 7 keep their icon and show only an unknown
                        // value.
                        if (uiresAmountEntry.refId > 7)
                        {
                            uiresAmountEntry.overrideLabel = StringTranslate.Translate("未知珍奇信号");
                        }

                        if (uiresAmountEntry.refId > 7)
                        {
                            uiresAmountEntry.SetObserved(false);
                        }
                        else
                        {
                            uiresAmountEntry.SetObserved(true);
                        }
                    }
                }
            }
            if (this.tipEntry != null)
            {
                if (!isObserved)
                {
                    this.tipEntry.valueString = StringTranslate.Translate("宇宙探索等级") + requirePlanetId.ToString();
                }
                else
                {
                    this.tipEntry.valueString = string.Empty;
                }
                // Once observed, the tip row is blank, so the height leaves it out and shrinks by
                // one row.
                this.SetResCount(isObserved ? this.entries.Count - 1 : this.entries.Count);
            }
        }
    }

    /// <summary>
    /// Reuses the last pooled row if there is one. Otherwise it clones the prefab under the
    /// prefab's own parent, so new rows share its layout container.
    /// </summary>
    private UIResAmountEntry GetEntry()
    {
        if (this.pool.Count > 0)
        {
            UIResAmountEntry result = this.pool[this.pool.Count - 1];
            this.pool.RemoveAt(this.pool.Count - 1);
            return result;
        }
        UIResAmountEntry result2 = UnityEngine.Object.Instantiate<UIResAmountEntry>(this.entryPrafab, this.entryPrafab.transform.parent);
        return result2;
    }

    protected override void _OnCreate()
    {
        this.pool = new List<UIResAmountEntry>();
        this.entries = new List<UIResAmountEntry>();
    }

    protected override void _OnDestroy()
    {
        this.pool.Clear();
        this.pool = null;
        this.entries.Clear();
        this.entries = null;
    }

    /// <summary>
    /// The panel cannot stay open without a planet.
    /// </summary>
    protected override void _OnOpen()
    {
        if (this.planet == null)
        {
            this._Close();
            return;
        }
    }

    protected override void _OnClose()
    {
        // Going through the setter sends all rows back to the pool.
        this.planet = null;
    }

    protected override void _OnUpdate()
    {
        // Dynamic values refresh every 30 frames rather than every frame.
        if (Time.frameCount % 30 == 0)
        {
            this.RefreshDynamicProperties();
        }
        bool starmap = UIGame.viewMode == EViewMode.Starmap;
        this.trslBg.gameObject.SetActive(!starmap);
        this.imgBg.gameObject.SetActive(starmap);
    }
}
