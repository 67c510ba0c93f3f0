/*
 * Shows a power network's figures in a panel: the network's id, five formatted energy values, the
 * satisfaction ratio, and four radial ring images. The owner sets powerNetwork and then calls
 * _Update, so every refresh reads whatever network was assigned last. _OnCreate must run before
 * any update, because the five StringBuilders are reused on every refresh instead of being
 * reallocated. When powerNetwork is null, the text and rings are blanked.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerNetworkDesc : ManualBehaviour
{
    [SerializeField]
    private Text idText;
    [SerializeField]
    private Text valueText1;
    [SerializeField]
    private Text valueText2;
    [SerializeField]
    private Text valueText3;
    [SerializeField]
    private Text valueText4;
    [SerializeField]
    private Text valueText5;
    [SerializeField]
    private Text valueTextc;
    [SerializeField]
    private Text labelTextc;
    [SerializeField]
    private Text labelText4;
    [SerializeField]
    private Image genCircle;
    [SerializeField]
    private Image consCircle;
    [SerializeField]
    private Image outCircle;
    [SerializeField]
    private Image inCircle;
    [SerializeField]
    private Color powerColor0;
    [SerializeField]
    private Color powerColor1;
    [SerializeField]
    private Color powerColor2;

    public PowerNetwork powerNetwork;

    /// <summary>
    /// Each buffer starts as nine spaces plus a unit letter, and WriteKMG writes into it in place
    /// on every update. The first four end in W; sb5, used for stored energy, ends in J.
    /// </summary>
    private StringBuilder sb1;
    private StringBuilder sb2;
    private StringBuilder sb3;
    private StringBuilder sb4;
    private StringBuilder sb5;

    protected override void _OnCreate()
    {
        this.sb1 = new StringBuilder("         W", 12);
        this.sb2 = new StringBuilder("         W", 12);
        this.sb3 = new StringBuilder("         W", 12);
        this.sb4 = new StringBuilder("         W", 12);
        this.sb5 = new StringBuilder("         J", 12);
    }
    
    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        return true;
    }
    
    protected override void _OnFree()
    {
    }

    /// <summary>
    /// Simplified Chinese gets 140-wide value fields; every other language gets 160.
    /// </summary>
    protected override void _OnOpen()
    {
        if (Localization.language == Language.zhCN) // 简体中文
        {
            this.valueText1.rectTransform.sizeDelta = new Vector2(140f, 20f);  
            this.valueText2.rectTransform.sizeDelta = new Vector2(140f, 20f);
            this.valueText3.rectTransform.sizeDelta = new Vector2(140f, 20f);
            this.valueText4.rectTransform.sizeDelta = new Vector2(140f, 20f);
            this.valueText5.rectTransform.sizeDelta = new Vector2(140f, 20f);
        }
        else
        {
            this.valueText1.rectTransform.sizeDelta = new Vector2(160f, 20f); 
            this.valueText2.rectTransform.sizeDelta = new Vector2(160f, 20f);
            this.valueText3.rectTransform.sizeDelta = new Vector2(160f, 20f);
            this.valueText4.rectTransform.sizeDelta = new Vector2(160f, 20f);
            this.valueText5.rectTransform.sizeDelta = new Vector2(160f, 20f);
        }
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        PowerNetwork powerNetwork = this.powerNetwork;

        // Without a network, every text and fill is cleared and both offset rings are turned back
        // to zero, so no values from the previous network remain.
        if (powerNetwork == null)
        {
            this.idText.text = "电网空".Translate();
            this.valueText1.text = string.Empty;
            this.valueText2.text = string.Empty;
            this.valueText3.text = string.Empty;
            this.valueText4.text = string.Empty;
            this.valueText5.text = string.Empty;
            this.valueTextc.text = string.Empty;
            this.genCircle.fillAmount = 0f;
            this.outCircle.fillAmount = 0f;
            this.consCircle.fillAmount = 0f;
            this.inCircle.fillAmount = 0f;
            this.outCircle.transform.eulerAngles = new Vector3(0f, 0f, 0f);
            this.inCircle.transform.eulerAngles = new Vector3(0f, 0f, 0f);
            return;
        }

        // The net flow through accumulators and exchange. Its sign picks the charge or discharge
        // label, and its absolute value is what row 4 shows.
        long accEnergyPerTick = powerNetwork.energyAccumulated + powerNetwork.energyExchanged;

        this.idText.text = "电网号".Translate() + powerNetwork.id.ToString();
        // The four W rows are scaled by 60, while energyStored goes out unscaled with its J unit.
        StringBuilderUtility.WriteKMG(this.sb1, 8, powerNetwork.energyCapacity * 60L, true);
        StringBuilderUtility.WriteKMG(this.sb2, 8, powerNetwork.energyRequired * 60L, true);
        StringBuilderUtility.WriteKMG(this.sb3, 8, powerNetwork.energyServed * 60L, true);
        StringBuilderUtility.WriteKMG(this.sb4, 8, Math.Abs(accEnergyPerTick) * 60L, true);
        StringBuilderUtility.WriteKMG(this.sb5, 8, powerNetwork.energyStored, true);
        this.valueText1.text = this.sb1.ToString();
        this.valueText2.text = this.sb2.ToString();
        this.valueText3.text = this.sb3.ToString();
        this.valueText4.text = this.sb4.ToString();
        this.valueText5.text = this.sb5.ToString();
        this.labelText4.text = accEnergyPerTick >= 0 ? "蓄电池充电".Translate() : "蓄电池放电".Translate();
       
        // A ratio of exactly 1.0 shows 0 % only when capacity is zero and nothing is discharging;
        // otherwise it shows 100 %.
        if (powerNetwork.consumerRatio == 1.0)
        {
            this.valueTextc.color = this.powerColor0;
            this.labelTextc.color = this.powerColor0;
            if (powerNetwork.energyCapacity == 0 && accEnergyPerTick >= 0)
            {
                this.valueTextc.text = "0 %";
            }
            else
            {
                this.valueTextc.text = "100 %";
            }
        }
        else if (powerNetwork.consumerRatio >= 0.1)
        {
            this.valueTextc.color = this.powerColor1;
            this.labelTextc.color = this.powerColor1;
            this.valueTextc.text = (powerNetwork.consumerRatio * 100.0).ToString("0.0") + " %";
        }
        else
        {
            this.valueTextc.color = this.powerColor2;
            this.labelTextc.color = this.powerColor2;
            this.valueTextc.text = "关闭".Translate();
        }

        // Splits the two signed flows into non-negative inflow and outflow parts. Flow into
        // storage adds to the supply ring; flow out of storage adds to the demand ring.
        long fromAccumulator = (powerNetwork.energyAccumulated > 0L) ? powerNetwork.energyAccumulated : 0L;
        long toAccumulator = (powerNetwork.energyAccumulated < 0L) ? -powerNetwork.energyAccumulated : 0L;
        long fromExchange = (powerNetwork.energyExchanged > 0L) ? powerNetwork.energyExchanged : 0L;
        long toExchange = (powerNetwork.energyExchanged < 0L) ? -powerNetwork.energyExchanged : 0L;
        long energyFrom = fromAccumulator + fromExchange;
        long energyTo = toAccumulator + toExchange;
        // The larger of the two ring totals becomes the full circle, so one ring is complete and
        // the other is drawn in proportion. Example: capacity 1000, required 900, accumulated
        // -200, exchanged 50 give energyTo 200 and energyFrom 50. The denominator is max(1200,
        // 950) = 1200, so gen 0.833, out 0.167, cons 0.75, in 0.042.
        long denominator = Math.Max(powerNetwork.energyCapacity + energyTo, powerNetwork.energyRequired + energyFrom);

        double genCircleFill = 0.0;
        double outCircleFill = 0.0;
        double consCircleFill = 0.0;
        double inCircleFill = 0.0;

        // A zero denominator leaves every fill at 0, which avoids dividing by zero.
        if (denominator > 0L)
        {
            genCircleFill = (double)powerNetwork.energyCapacity / (double)denominator;
            outCircleFill = (double)energyTo / (double)denominator;
            consCircleFill = (double)powerNetwork.energyRequired / (double)denominator;
            inCircleFill = (double)energyFrom / (double)denominator;
        }

        this.genCircle.fillAmount = (float)(genCircleFill);
        this.outCircle.fillAmount = (float)(outCircleFill);
        this.consCircle.fillAmount = (float)(consCircleFill);
        this.inCircle.fillAmount = (float)(inCircleFill);
        // Each secondary ring is rotated by its partner's fill so that it starts where the partner
        // ends. In the example above, outCircle turns -300 degrees and continues genCircle's arc.
        this.outCircle.transform.eulerAngles = new Vector3(0f, 0f, (float)(-360.0 * genCircleFill));
        this.inCircle.transform.eulerAngles = new Vector3(0f, 0f, (float)(-360.0 * consCircleFill));
    }
}
