/*
 * Pops up a balloon tip that plays its optional Tweener on open, stays for lifeTime seconds, fades
 * out through its CanvasGroup and then closes itself; clicking it closes it early. Each open
 * increments pop, which popOver compares against popCount, and sizes the balloon for CJK or
 * alphabetic text.
 */
using UnityEngine;
using UnityEngine.UI;
using GALRIDOR;

public class UIRandomTip : ManualBehaviour
{
    private Tweener tweener;

    private CanvasGroup canvas;

    private Button bodyButton;

    [System.NonSerialized]
    public RectTransform rectTrans;

    [System.NonSerialized]
    public RectTransform balloonTrans;

    public float lifeTime = 3f;

    public Vector2 alphaSize;

    public Vector2 cjkSize;


    public int featureId;

    public int randomTipId;

    private float life;

    public float delayTime;

    public float initDelay;

    public float delay;

    public int popCount;

    public int pop;

    public bool popOver
    {
        get
        {
            return this.pop >= this.popCount;
        }
    }

    public bool delayOver
    {
        get
        {
            return this.delay >= this.delayTime;
        }
    }

    public Vector2 position
    {
        get
        {
            return rectTrans.anchoredPosition;
        }
        set
        {
            rectTrans.anchoredPosition = value;
        }
    }

    protected override void _OnCreate()
    {
        this.rectTrans = base.GetComponent<RectTransform>();
        this.balloonTrans = this.rectTrans.GetChild(0) as RectTransform;
        this.tweener = base.GetComponent<Tweener>();
        this.canvas = base.GetComponent<CanvasGroup>();
        this.bodyButton = base.GetComponent<Button>();
        if (this.bodyButton != null)
        {
            this.bodyButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnBodyClick));
        }
    }

    protected override void _OnDestroy()
    {
        if (this.bodyButton != null)
        {
            this.bodyButton.onClick.RemoveAllListeners();
        }
    }

    protected override bool _OnInit()
    {
        // Init restores delay to initDelay and the pop count to 0; opening then sets delay to 0.
        this.delay = this.initDelay;
        this.pop = 0;
        return base._OnInit();
    }

    protected override void _OnOpen()
    {
        if (this.tweener != null)
        {
            this.tweener.enabled = true;
            this.tweener.Play0To1();
        }
        // Starting at -0.3 adds 0.3 s of life. With lifeTime 3, alpha stays 1 until life reaches
        // 2, is 0.5 at 2.5, and the tip closes just past 3, which is 3.3 s after opening.
        this.life = -0.3f;
        this.delay = 0f;
        this.pop++;

        Vector2 vector = this.balloonTrans.sizeDelta;
        // The preset sizes replace the balloon's own size only when both are set (squared length
        // above 1); French text gets 18 more height in either case.
        if (balloonTrans != null && cjkSize.sqrMagnitude > 1 && alphaSize.sqrMagnitude > 1)
        {
            if (Localization.isCJK)
            {
                vector = cjkSize;
            }
            else
            {
                vector = alphaSize;
            }
        }
        if (Localization.language == Language.frFR)
        {
            vector.y += 18f;
        }
        this.balloonTrans.sizeDelta = vector;
        // A positive id tells the game scenario that this tip was shown.
        if (randomTipId > 0)
        {
            GameMain.gameScenario.NotifyOnRandomTip(randomTipId);
        }
    }

    protected override void _OnClose()
    {
        if (this.tweener != null)
        {
            this.tweener.normalizedTime = 0f;
        }
        this.life = 0f;
    }

    private void Update()
    {
        if (this.active)
        {
            this.life += Time.deltaTime;
            if (this.canvas != null)
            {
                // Alpha is the remaining life clamped to 0..1, so the fade happens only in the
                // final second.
                this.canvas.alpha = Mathf.Clamp01(this.lifeTime - this.life);
            }
            if (this.life > this.lifeTime)
            {
                this._Close();
            }
        }
    }

    public void OnBodyClick()
    {
        this._Close();
    }
}
