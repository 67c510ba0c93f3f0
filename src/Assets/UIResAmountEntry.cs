/*
 * Drives one row of a resource amount list. SetInfo fills the label, icon, tooltip and colours,
 * optionally creates a StringBuilder, and shows the row; SetEmpty clears everything and hides it.
 * Callers may edit sb in place and then call DisplayStringBuilder to copy its text into the value
 * label.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIResAmountEntry : MonoBehaviour
{
    [SerializeField]
    private RectTransform rectTrans;
    [SerializeField]
    private Text labelText;
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private UIButton iconButton;
    [SerializeField]
    private Text valueText;
    [SerializeField]
    private UnityEngine.Color normalColor;
    [SerializeField]
    private UnityEngine.Color highlightColor;

    /// <summary>
    /// Replaced by SetInfo only when a non-empty format is given, so an empty format leaves any
    /// earlier builder in place; SetEmpty sets it to null.
    /// </summary>
    public StringBuilder sb { get; private set; }
    public int refId;

    public string valueString
    {
        get
        {
            return this.valueText.text;
        }
        set
        {
            this.valueText.text = value;
        }
    }

    private string _label;
    private string _overrideLabel;

    /// <summary>
    /// Assigning null or empty restores the label passed to SetInfo; any other text is shown
    /// instead, while _label is kept.
    /// </summary>
    public string overrideLabel
    {
        get
        {
            return this._overrideLabel;
        }
        set
        {
            this._overrideLabel = value;
            if (string.IsNullOrEmpty(this._overrideLabel))
            {
                this.labelText.text = this._label;
            }
            else
            {
                this.labelText.text = this._overrideLabel;
            }
        }
    }

    /// <summary>
    /// Keeps the icon from SetInfo so SetObserved can switch back to it after showing iconHide.
    /// </summary>
    private Sprite iconVein;
    [SerializeField]
    private Sprite iconHide;
    [SerializeField]
    private bool observed = true;

    public void SetIndex(int index)
    {
        // Rows stack downward 20 units apart and keep their x; index 3 gives y = -60.
        this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, (float)(-20 * index));
    }

    public void SetInfo(int index, string label, Sprite icon, string tip, bool highlightLabel, bool highlightValue, string strBuilderFormat)
    {
        this.SetIndex(index);
        this.labelText.text = label;
        this._label = label;
        // Sets the backing field directly, so the label just written stays visible.
        this._overrideLabel = string.Empty;
        this.iconImage.sprite = icon;
        this.iconImage.enabled = (icon != null);
        this.iconVein = icon;
        this.labelText.color = (highlightLabel ? this.highlightColor : this.normalColor);
        this.valueText.color = (highlightValue ? this.highlightColor : this.normalColor);
        if (!string.IsNullOrEmpty(tip))
        {
            this.iconButton.tips.tipTitle = label;
            this.iconButton.tips.tipText = tip;
            // With a tip, the tooltip button only works when there is an icon to hover.
            this.iconButton.enabled = (icon != null);
        }
        else
        {
            this.iconButton.enabled = false;
        }
        this.valueText.text = string.Empty;
        if (!string.IsNullOrEmpty(strBuilderFormat))
        {
            // Capacity is the format length plus 2.
            this.sb = new StringBuilder(strBuilderFormat, strBuilderFormat.Length + 2);
        }
        base.gameObject.SetActive(true);
    }

    public void SetObserved(bool observed)
    {
        this.observed = observed;
        // iconImage.enabled is left alone, so a row set without an icon stays hidden even when
        // iconHide exists.
        this.iconImage.sprite = (this.observed ? this.iconVein : this.iconHide);
        // The tooltip button is active only while observed and when a real icon was supplied.
        this.iconButton.enabled = (this.observed && this.iconVein != null);
    }

    public void SetEmpty()
    {
        this.refId = 0;
        this._label = string.Empty;
        this._overrideLabel = string.Empty;
        this.labelText.text = string.Empty;
        this.iconImage.sprite = null;
        this.iconImage.enabled = false;
        this.iconButton.tips.tipTitle = string.Empty;
        this.iconButton.tips.tipText = string.Empty;
        this.iconButton.enabled = false;
        this.valueText.text = string.Empty;
        this.sb = null;
        base.gameObject.SetActive(false);
    }

    public void DisplayStringBuilder()
    {
        // Without a builder the value text is left unchanged.
        if (this.sb != null)
        {
            this.valueText.text = this.sb.ToString();
        }
    }
}
