/*
 * Drives one pick-up notice. SetData fills the icon, name, gained amount and total, and starts the
 * tweeners. The per-frame update counts the total up, then fades and frees the node. fadeOutCalled
 * is true from a reset until _OnOpen, and again once fading starts; the manager checks it before
 * reusing a node for the same item. Closing resets the fields and removes the node from its
 * manager's list.
 */
using UnityEngine;
using UnityEngine.UI;
using GALRIDOR;

public class UIItemupNode : ManualBehaviour
{
    public UIItemup itemup;
    public RectTransform trans;

    [SerializeField]
    private Image itemIconImage;
    [SerializeField]
    private Text itemNameText;
    [SerializeField]
    private Text getNumText;
    [SerializeField]
    private Text totalNumText;
    public Tweener[] tweeners;
    [SerializeField]
    private TweenSizeDelta sizeTween;

    [System.NonSerialized]
    public int itemId = 0;
    private int getCount;
    private int prevCount;
    private int totalCount;
    private float displayCount;

    private float time;

    [System.NonSerialized]
    public bool fadeOutCalled = true;

    private void _Reset()
    {
        itemId = 0;
        getCount = 0;
        totalCount = 0;
        displayCount = 0f;

        time = 0f;

        itemIconImage.sprite = null;
        getNumText.text = string.Empty;
        totalNumText.text = string.Empty;
        itemNameText.text = string.Empty;

        fadeOutCalled = true;
    }

    protected override bool _OnInit()
    {
        trans.anchoredPosition = Vector2.zero;
        _Reset();

        return true;
    }

    protected override void _OnFree()
    {

    }

    public void SetData(int _itemId, int _getCnt, int _prevCnt, int _totalCnt)
    {
        if (fadeOutCalled)
        {
            Assert.CannotBeReached();
            return;
        }

        // A repeat for the same item adds to getCount and replays only tweeners 1 and 2 part-way.
        // time restarts at 0.3 instead of 0, which extends the node's life.
        bool non_refield = _itemId != itemId;

        itemId = _itemId;
        getCount += _getCnt;
        prevCount = _prevCnt;
        totalCount = _totalCnt;
        displayCount = prevCount;

        ItemProto item = LDB.items.Select(_itemId);
        if (item == null)
        {
            _Close();
            return;
        }

        itemIconImage.sprite = item.iconSprite;
        getNumText.text = "+ " + getCount;
        itemNameText.text = item.name;
        totalNumText.text = displayCount.ToString("#,##0");
        // The node width follows the name width plus 140, capped at 300.
        sizeTween.to = new Vector2(Mathf.Min(300, itemNameText.preferredWidth + 140), sizeTween.to.y);
        if (non_refield)
        {
            for (int i = 0; i < tweeners.Length; i++)
            {
                tweeners[i].Play0To1();
            }
        }
        else
        { // refresh nums only
            tweeners[1].Play0To1();
            tweeners[1].normalizedTime = 0.3f;
            tweeners[2].Play0To1();
            tweeners[2].normalizedTime = 0.5f;
        }

        time = non_refield ? 0f : 0.3f;
    }

    protected override void _OnOpen()
    {
        fadeOutCalled = false;
    }

    protected override void _OnClose()
    {
        _Reset();
        itemup.Remove(this);
    }

    protected override void _OnUpdate()
    {
        time += Time.deltaTime;
        // After 0.35 s the gained amount resets, so later additions start a fresh sum.
        if (time > 0.35f)
        {
            getCount = 0;
        }
        if (time > 0.45f)
        {
            // The shown total closes 10% of the gap each frame, e.g. 10 heading to 20 shows 11,
            // then 11.9.
            displayCount = displayCount * (1 - 0.1f) + totalCount * 0.1f;
        }

        // The text changes only while the shown total is still below the target.
        if (totalCount - displayCount > 0.01f)
        {
            totalNumText.text = displayCount.ToString("#,##0");
        }

        // After 5 s the tweeners play backwards once, and 0.8 s later the node is freed.
        if (time > 5)
        {
            if (!fadeOutCalled)
            {
                for (int i = 0; i < tweeners.Length; i++)
                {
                    tweeners[i].Play1To0();
                }
            }
            fadeOutCalled = true;
        }

        if (time > 5.8f)
        {
            _Free();
        }
    }
}
