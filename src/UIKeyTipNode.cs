/*
 * Shows one hint row that pairs a key, a mouse button or a key-plus-mouse combination with a text,
 * and slides it in and out horizontally. One of the Set methods picks which icon group is shown
 * and how wide the code area is. SlideIn opens the node and sets the slide target. Each update
 * eases the slide and the row's height toward its index. index places the row 50 px below the
 * previous one, and a node that has slid fully out closes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIKeyTipNode : ManualBehaviour
{
    public UIKeyTips tipManager;
    public int index;

    [SerializeField]
    private RectTransform rectTrans;
    [SerializeField]
    private RectTransform codeGroup;

    // Mouse
    [SerializeField]
    private Image mouseImageGroup;
    [SerializeField]
    private Image mouseButtonImage;
    [SerializeField]
    private Text mouseButtonText;

    // Key
    [SerializeField]
    private Image keyImageGroup;
    [SerializeField]
    private Text keyCodeText;

    // Combine Mouse
    [SerializeField]
    private Image combineMouseImageGroup;
    [SerializeField]
    private Image combineMouseButtonImage;
    [SerializeField]
    private Text combineMouseButtonText;
    [SerializeField]
    private Text combineKeyCodeText;

    [SerializeField]
    private Text tipTextComp;

    [SerializeField]
    private Sprite mouseLeftButton;
    [SerializeField]
    private Sprite mouseRightButton;
    [SerializeField]
    private Sprite mouseMiddleButton;

    /// <summary>
    /// slide runs from 0 (x 280) to 1 (x 0), and targetSlide is the value it eases toward.
    /// </summary>
    private float slide;
    private float targetSlide;
    private float yPos;
    public bool desired;

    public void SlideIn()
    {
        _Open();
        targetSlide = 1f;
    }

    public void SlideOut()
    {
        targetSlide = 0f;
    }

    public void SetKeyTip(string key, string tipText)
    {
        // Each Set method activates only its own icon group and sets the code area width: 50 for
        // one key or button, 90 for two keys, 100 for a key with a button.
        codeGroup.sizeDelta = new Vector2(50, 0);
        keyImageGroup.rectTransform.sizeDelta = new Vector2(40, 40);
        tipTextComp.text = tipText;
        keyImageGroup.gameObject.SetActive(true);
        keyCodeText.text = key;
    }

    public void SetMouseTip(int mouseButton, string tipText)
    {
        codeGroup.sizeDelta = new Vector2(50, 0);
        tipTextComp.text = tipText;
        mouseImageGroup.gameObject.SetActive(true);
        // Buttons 0, 1 and 2 are left, right and middle. Any other value leaves the previous
        // sprite and letter in place.
        if (mouseButton == 0)
        {
            mouseButtonImage.sprite = mouseLeftButton;
            mouseButtonText.text = "L";
        }
        else if (mouseButton == 1)
        {
            mouseButtonImage.sprite = mouseRightButton;
            mouseButtonText.text = "R";
        }
        else if (mouseButton == 2)
        {
            mouseButtonImage.sprite = mouseMiddleButton;
            mouseButtonText.text = "M";
        }
    }

    public void SetCombineKeyTip(string holdkey, string key, string tipText)
    {
        // The key image doubles to 80 wide to fit both keys joined by '+'.
        codeGroup.sizeDelta = new Vector2(90, 0);
        keyImageGroup.rectTransform.sizeDelta = new Vector2(80, 40);
        tipTextComp.text = tipText;
        keyImageGroup.gameObject.SetActive(true);
        keyCodeText.text = holdkey + "+" + key;
    }

    public void SetCombineKeyMouseTip(string key, int mouseButton, string tipText)
    {
        codeGroup.sizeDelta = new Vector2(100, 0);
        tipTextComp.text = tipText;
        combineMouseImageGroup.gameObject.SetActive(true);
        combineKeyCodeText.text = key;
        if (mouseButton == 0)
        {
            combineMouseButtonImage.sprite = mouseLeftButton;
            combineMouseButtonText.text = "L";
        }
        else if (mouseButton == 1)
        {
            combineMouseButtonImage.sprite = mouseRightButton;
            combineMouseButtonText.text = "R";
        }
        else if (mouseButton == 2)
        {
            combineMouseButtonImage.sprite = mouseMiddleButton;
            combineMouseButtonText.text = "M";
        }
    }

    protected override void _OnCreate()
    {
        // Starts at x 280, the slid-out position.
        rectTrans.anchoredPosition = new Vector2(280, 0);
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

    protected override void _OnOpen()
    {
        // Opening snaps the row to its index position at x 280, so it slides in from the right.
        yPos = index * -50;
        rectTrans.anchoredPosition = new Vector2(280, index * - 50);
    }

    protected override void _OnClose()
    {

    }

    protected override void _OnUpdate()
    {
        slide = Lerp.Tween(slide, targetSlide, 12f);
        // yPos eases toward the index slot, so rows move smoothly when index changes while the
        // node is open.
        yPos = Lerp.Tween(yPos, index * -50, 12f);

        // The position is rounded to whole pixels.
        rectTrans.anchoredPosition = new Vector2(Mathf.Round(Mathf.Lerp(280, 0, slide)), Mathf.Round(yPos));
        
        // The node closes only after it has been told to slide out and slide has reached 0.
        if (targetSlide == 0 && slide == 0)
        {
            _Close();
        }
    }

}
