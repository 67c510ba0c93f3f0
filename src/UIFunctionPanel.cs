/*
 * Lays out the function panel around the build menu. Each frame it picks a target position and
 * width for the background, from guide completion and from whether the build menu is open and in
 * which category. The current values are then moved toward those targets. The background takes
 * bgRemoveColor in remove mode. Once the panel has been open over a second with the guide complete
 * and not in starmap view, the menu tweener plays forward, and the planet globe and game menu open
 * or close with it.
 */
using GALRIDOR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFunctionPanel : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] RectTransform rectTrans;
    [SerializeField] RectTransform bgTrans;
    [SerializeField] Graphic bgImage;
    [SerializeField] UIBuildMenu buildMenu;
    [SerializeField] GameObject needResearchTipGroup;
    [SerializeField] private GALRIDOR.Tweener menuTweener;
    /// <summary>
    /// Captured from bgImage at creation so the remove-mode tint can be undone.
    /// </summary>
    Color bgNormalColor;
    public Color bgRemoveColor;

    /// <summary>
    /// Current values that _OnUpdate moves toward the matching *Wanted targets.
    /// </summary>
    float pos;
    float width;
    float gpos;

    float posWanted = -135f;
    float widthWanted = 700 + 70f;
    float gposWanted = -200f;

    public float openedTime;

    [HideInInspector] public bool isPointEnter = false;

    protected override void _OnCreate()
    {
        bgNormalColor = bgImage.color;
    }
    protected override bool _OnInit()
    {
        posWanted            = -135f;
        widthWanted          =  700f + 70f;
        pos = -135f;
        width = 700f + 70f;
        gposWanted = -200f;
        gpos = -200f;
        return true;
    }

    protected override void _OnOpen()
    {
        openedTime = 0f;
        // gpos snaps to its target on open instead of sliding. A running guide uses -200,
        // otherwise 0.
        gposWanted = GameMain.data.guideRunning ? -200f : 0f;
        gpos = gposWanted;
    }

    protected override void _OnClose()
    {
        openedTime = 0f;
        isPointEnter = false;
    }

    protected override void _OnFree()
    { }

    protected override void _OnUpdate()
    {
        // time
        if (this.openedTime == 0)
        {
            this.menuTweener.normalizedTime = 0f;
        }
        GameData gameData = this.data as GameData;
        bool complete = gameData.guideComplete;
        openedTime += Time.deltaTime;

        Color bgColor = bgNormalColor;

        if (complete)
        {
            if (buildMenu.active)
            {
                // Categories 1 to 9 give pos 0 and width 700. Any other open state gives -75 and
                // 730. A closed menu or an incomplete guide gives -135 and 770.
                if (buildMenu.currentCategory >= 1 && buildMenu.currentCategory <= 9)
                {
                    posWanted = 0;
                    widthWanted = 700;
                }
                else
                {
                    posWanted = -75f;
                    widthWanted = 700f + 30;
                }
                if (buildMenu.isRemoveMode)
                {
                    bgColor = bgRemoveColor;
                }
            }
            else
            {
                posWanted = -135f;
                widthWanted = 700f + 70f;
            }
        }
        else
        {
            posWanted = -135f;
            widthWanted = 700f + 70f;
        }
        gposWanted = GameMain.data.guideRunning ? -200f : 0f;

        bgImage.color = bgColor;

        // Each value moves toward its target through Lerp.Tween with rate 18 on every frame.
        pos = Lerp.Tween(pos, posWanted, 18f);
        width = Lerp.Tween(width, widthWanted, 18f);
        gpos = Lerp.Tween(gpos, gposWanted, 18f);

        bool techUnlocked = GameMain.history.TechUnlocked(1001);
        bool showResearch = !techUnlocked && !GameMain.mainPlayer.sailing;

        rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, gpos);
        bgTrans.anchoredPosition = new Vector2(bgTrans.anchoredPosition.x, pos);
        bgTrans.sizeDelta = new Vector2(width, bgTrans.sizeDelta.y);

        // SetActive is called only when the state actually changes.
        if (needResearchTipGroup.activeSelf != showResearch)
        {
            needResearchTipGroup.SetActive(showResearch);
        }

        // The menu shows only after the panel has been open for more than one second, the guide is
        // complete, and the view is not starmap.
        bool showMenu = openedTime > 1f && complete;
        UIGame uIGame = UIRoot.instance.uiGame;
        if (UIGame.viewMode == EViewMode.Starmap)
        {
            showMenu = false;
        }
        if (showMenu && this.menuTweener.normalizedTime < 1.0)
        {
            this.menuTweener.Play0To1Continuing();
        }
        else if (!showMenu && this.menuTweener.normalizedTime > 0.0)
        {
            this.menuTweener.Play1To0Continuing();
        }
        // The planet globe and game menu stay open whenever the tweener is above 0 and close only
        // at exactly 0.
        if (this.menuTweener.normalizedTime == 0.0)
        {
            uIGame.planetGlobe._Close();
            uIGame.gameMenu._Close();
        }
        else
        {
            uIGame.planetGlobe._Open();
            uIGame.gameMenu._Open();
        }
    }

    public void OnPointerEnter(PointerEventData _eventData)
    {
        isPointEnter = true;
    }

    public void OnPointerExit(PointerEventData _eventData)
    {
        isPointEnter = false;
    }

    /// <summary>
    /// Pointer state is also cleared when the application loses focus.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            isPointEnter = false;
        }
    }
}
