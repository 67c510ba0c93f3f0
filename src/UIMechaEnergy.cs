/*
 * Drives the mecha energy bar from the Mecha in data. Each update sets the fill ratio, a numeric
 * readout, and up to three arrows whose direction and count follow the sign and size of
 * totalEnergyChange. It also flashes the bar while draining below 20 %. While the tooltip is
 * showing, EnergyChangeString rebuilds a per-source breakdown every 20 frames. The three
 * StringBuilders are reused across calls rather than reallocated.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIMechaEnergy : ManualBehaviour
{
    [SerializeField]
    Image energyBar;
    [SerializeField]
    Text energyText;
    [SerializeField]
    RectTransform arrowGroup;
    [SerializeField]
    Image[] arrows;
    [SerializeField]
    UIButton energyChangesTip;
    [SerializeField]
    GALRIDOR.Tweener flashTweener;
    [SerializeField]
    Color leftColor;
    [SerializeField]
    Color rightColor;
    [SerializeField]
    Sprite leftArrow;
    [SerializeField]
    Sprite rightArrow;
    StringBuilder textBuilderJ;
    StringBuilder textBuilderW;
    StringBuilder textBuilderW2;
    int framenum;

    protected override void _OnCreate()
    {
        // Each builder holds padding followed by a fixed tail, and WriteKMG receives it with width
        // 8. textBuilderW's tail closes the color tag opened in EnergyChangeString and ends the
        // line. textBuilderW2 closes the tag without a line break, for the final total entry.
        textBuilderJ = new StringBuilder("         J", 12);
        textBuilderW = new StringBuilder("         W</color>\r\n", 20);
        textBuilderW2 = new StringBuilder("         W</color>", 20);//比textBuilderW少换行
    }

    public string EnergyChangeString(Mecha mecha, int func)
    {
        // func below 32 reads one slot of energyChanges; 32 or above reads totalEnergyChange.
        // Either value is multiplied by 60 before rounding.
        double wattPower = func < 32 ? mecha.energyChanges[func] * 60.0 : mecha.totalEnergyChange * 60.0;
        bool negative = wattPower < 0.0;
        // Rounds half away from zero. Example: -0.6 becomes -1.1 and truncates to -1, while 0.004
        // × 60 = 0.24 becomes 0.74 and truncates to 0.
        long num = (long)(wattPower + (negative ? -0.5 : 0.5));
        // A value that rounds to zero yields an empty string, so the entry is left out of the
        // tooltip.
        if (num == 0L) return string.Empty;
        StringBuilder current = func < 32 ? textBuilderW : textBuilderW2;
        StringBuilderUtility.WriteKMG(current, 8, num, true);
        // The text is copied out right away because the same builder is overwritten on the next
        // call. The sign picks the color tag; labels exist for 0–9 and 32, and any other func gets
        // the default label.
        string numstr = current.ToString();
        if (negative)
        {
            switch (func)
            {
                case 0: return StringTranslate.Translate("核心发电") + "<color=\"#FD965EC0\">" + numstr;
                case 1: return StringTranslate.Translate("燃烧室发电") + "<color=\"#FD965EC0\">" + numstr;
                case 2: return StringTranslate.Translate("电网充电") + "<color=\"#FD965EC0\">" + numstr;
                case 3: return StringTranslate.Translate("机体移动") + "<color=\"#FD965EC0\">" + numstr;
                case 4: return StringTranslate.Translate("推进器") + "<color=\"#FD965EC0\">" + numstr;
                case 5: return StringTranslate.Translate("采集作业") + "<color=\"#FD965EC0\">" + numstr;
                case 6: return StringTranslate.Translate("合成器") + "<color=\"#FD965EC0\">" + numstr;
                case 7: return StringTranslate.Translate("实验室") + "<color=\"#FD965EC0\">" + numstr;
                case 8: return StringTranslate.Translate("建设机") + "<color=\"#FD965EC0\">" + numstr;
                case 9: return StringTranslate.Translate("曲率驱动") + "<color=\"#FD965EC0\">" + numstr;
                case 32: return StringTranslate.Translate("总计") + "<color=\"#FD965EC0\">" + numstr;
                default: return StringTranslate.Translate("未知用途") + "<color=\"#FD965EC0\">" + numstr;
            }
        }
        else
        {
            switch (func)
            {
                case 0: return StringTranslate.Translate("核心发电") + "<color=\"#61D8FFC0\">" + numstr;
                case 1: return StringTranslate.Translate("燃烧室发电") + "<color=\"#61D8FFC0\">" + numstr;
                case 2: return StringTranslate.Translate("电网充电") + "<color=\"#61D8FFC0\">" + numstr;
                case 3: return StringTranslate.Translate("机体移动") + "<color=\"#61D8FFC0\">" + numstr;
                case 4: return StringTranslate.Translate("推进器") + "<color=\"#61D8FFC0\">" + numstr;
                case 5: return StringTranslate.Translate("采集作业") + "<color=\"#61D8FFC0\">" + numstr;
                case 6: return StringTranslate.Translate("合成器") + "<color=\"#61D8FFC0\">" + numstr;
                case 7: return StringTranslate.Translate("实验室") + "<color=\"#61D8FFC0\">" + numstr;
                case 8: return StringTranslate.Translate("建设机") + "<color=\"#61D8FFC0\">" + numstr;
                case 9: return StringTranslate.Translate("曲率驱动") + "<color=\"#61D8FFC0\">" + numstr;
                case 32: return StringTranslate.Translate("总计") + "<color=\"#61D8FFC0\">" + numstr;
                default: return StringTranslate.Translate("未知用途") + "<color=\"#61D8FFC0\">" + numstr;
            }
        }
    }

    protected override void _OnUpdate()
    {
        if (GameMain.mainPlayer == null) return;
        Mecha mecha = data as Mecha;
        // A zero capacity gives a zero fill, which avoids dividing by zero.
        energyBar.fillAmount = mecha.coreEnergyCap == 0.0 ? 0.0f : (float)(mecha.coreEnergy / mecha.coreEnergyCap);
        float x = energyBar.fillAmount * 500f;
        arrowGroup.anchoredPosition = new Vector2(x, 0f);
        // Adds 0.1 before truncating to a long for the joule readout.
        long energylong = (long)(mecha.coreEnergy + 0.1);
        StringBuilderUtility.WriteKMG(textBuilderJ, 8, energylong, true);
        energyText.text = textBuilderJ.ToString();

        double totalEnergy = mecha.totalEnergyChange;
        int arrowCount = 0;
        if (totalEnergy < 0.0)
        {
            foreach (Image a in arrows)
            {
                a.sprite = leftArrow;
                a.color = leftColor;
            }
            // Arrow count falls as the capacity-to-rate ratio grows. Example: capacity 1,000,000
            // draining 100 per tick gives a ratio of 10,000, which is above 4000 but not above
            // 18000, so 2 arrows. A zero total leaves the count at 0 and the sprites unchanged.
            double ratio = mecha.coreEnergyCap / -totalEnergy;
            if (ratio > 18000.0)
            {
                arrowCount = 1;
            }
            else if (ratio > 4000.0)
            {
                arrowCount = 2;
            }
            else
            {
                arrowCount = 3;
            }
        }
        else if (totalEnergy > 0.0)
        {
            foreach (Image a in arrows)
            {
                a.sprite = rightArrow;
                a.color = rightColor;
            }
            double ratio = mecha.coreEnergyCap / totalEnergy;
            if (ratio > 18000.0)
            {
                arrowCount = 1;
            }
            else if (ratio > 4000.0)
            {
                arrowCount = 2;
            }
            else
            {
                arrowCount = 3;
            }
        }
        // Only the first arrowCount images are enabled, so fewer than three show if the array is
        // shorter.
        for (int j = 0; j < arrows.Length; j++)
        {
            if (j < arrowCount)
            {
                arrows[j].enabled = (true);
            }
            else
            {
                arrows[j].enabled = (false);
            }
        }
        // When the flash condition ends, the tweener is not disabled; its play mode switches to
        // StopWhenBackToBeginning instead.
        if (totalEnergy < 0.0 && energyBar.fillAmount < 0.2f)
        {
            flashTweener.enabled = (true);
            flashTweener.playMode = GALRIDOR.PlayMode.PlayForever;
        }
        else
        {
            flashTweener.playMode = GALRIDOR.PlayMode.StopWhenBackToBeginning;
        }
        // The arrow group tracks the fill edge at fillAmount × 500 and hides near the right end.
        // Example: with 3 arrows it hides once x reaches 485.
        arrowGroup.gameObject.SetActive(x < 503 - arrowCount * 6);
        if (energyChangesTip.tipShowing)
        {
            // framenum is reset to 0 while the tip is hidden, so the tooltip is rebuilt on the
            // first frame it shows and then every 20th frame.
            bool updateTips = framenum % 20 == 0;
            framenum++;
            if (updateTips)
            {
                string tipstr = string.Empty;
                bool addstr = false;
                for (int i = 0; i <= 2; i++)
                {
                    // Slots 0–2 with a positive change are listed under one header, and slots 3–31
                    // with a negative change under another. A header appears only before its first
                    // entry. The 0.017 threshold times 60 is 1.02, so every listed entry rounds to
                    // at least 1 and is never empty.
                    if (mecha.energyChanges[i] > 0.017)
                    {
                        if (!addstr)
                        {
                            tipstr += StringTranslate.Translate("发电") + "\r\n";
                            addstr = true;
                        }
                        tipstr += EnergyChangeString(mecha, i);
                    }
                }
                addstr = false;
                for (int i = 3; i < 32; i++)
                {
                    if (mecha.energyChanges[i] < -0.017)
                    {
                        if (!addstr)
                        {
                            tipstr += StringTranslate.Translate("使用") + "\r\n";
                            addstr = true;
                        }
                        tipstr += EnergyChangeString(mecha, i);
                    }
                }
                // A blank line separates the per-source entries from the total line, which ends
                // without a line break.
                tipstr += "\r\n";
                tipstr += EnergyChangeString(mecha, 32);
                energyChangesTip.tips.tipText = tipstr;
                energyChangesTip.UpdateTip();
            }
        }
        else
        {
            framenum = 0;
        }
    }
}
