/*
 * Holds the tutorial list and coordinates one running tutorial (currentIndex) with one offered
 * tutorial (suggestIndex). Lifecycle calls are forwarded to the tutorials from index 1 up. The
 * button handlers start, dismiss or abort a tutorial. Each update drives the running tutorial if
 * there is one, then slides the suggestion group in or out and swaps which buttons are visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITutorialManager : ManualBehaviour
{
    public UITutorial currentTutorial
    {
        get
        {
            return this.currentIndex < 0 || this.currentIndex >= this.tutorials.Length ? null : this.tutorials[this.currentIndex];
        }
    }

    public UITutorial suggestTutorial
    {
        get
        {
            return this.suggestIndex < 0 || this.suggestIndex >= this.tutorials.Length ? null : this.tutorials[this.suggestIndex];
        }
    }

    protected override void _OnCreate()
    {
        // Index 0 is skipped here and in each of the other forwarded lifecycle calls.
        for (int i = 1; i < this.tutorials.Length; i++)
        {
            this.tutorials[i]._Create();
        }
    }

    protected override void _OnDestroy()
    {
        for (int i = 1; i < this.tutorials.Length; i++)
        {
            this.tutorials[i]._Destroy();
        }
    }

    protected override bool _OnInit()
    {
        for (int i = 1; i < this.tutorials.Length; i++)
        {
            this.tutorials[i]._Init(this.data);
        }
        return true;
    }

    protected override void _OnRegEvent()
    {
        this.suggestStartButton.onClick += this.OnSuggestStartButtonClick;
        this.suggestCancelButton.onClick += this.OnSuggestCancelButtonClick;
        this.tutorialAbortButton.onClick += this.OnTutorialAbortClick;
        this.tutorialDoneButton.onClick += this.OnTutorialDoneClick;
    }

    protected override void _OnUnregEvent()
    {
        this.suggestStartButton.onClick -= this.OnSuggestStartButtonClick;
        this.suggestCancelButton.onClick -= this.OnSuggestCancelButtonClick;
        this.tutorialAbortButton.onClick -= this.OnTutorialAbortClick;
        this.tutorialDoneButton.onClick -= this.OnTutorialDoneClick;
    }

    protected override void _OnFree()
    {
        for (int i = 1; i < this.tutorials.Length; i++)
        {
            this.tutorials[i]._Free();
        }
        // Index 0 is the reset value, used both here and by CloseCurrentTutorial.
        this.currentIndex = 0;
    }

    protected override void _OnClose()
    {
        this.CloseCurrentTutorial();
    }

    public void BeginTutorial(int index)
    {
        // Opens the chosen tutorial and builds the completion message from the translated template
        // and the tutorial's translated name; an out-of-range index opens nothing.
        this.currentIndex = index;
        if (this.currentTutorial != null)
        {
            this.currentTutorial._Open();
            this.completeText.text = string.Format(StringTranslate.Translate("恭喜通过教程"), StringTranslate.Translate(this.currentTutorial.tutorialName));
        }
    }

    public void CloseCurrentTutorial()
    {
        if (this.currentTutorial != null)
        {
            this.currentTutorial._Close();
            this.currentIndex = 0;
        }
    }

    public void SuggestTutorial(int index)
    {
        this.suggestIndex = index;
    }

    protected override void _OnUpdate()
    {
        if (this.currentTutorial != null)
        {
            // While a tutorial runs, the suggestion tracks it so the panel shows its icon and
            // name, and the completion text appears once the tutorial reports finished.
            this.suggestIndex = this.currentIndex;
            this.currentTutorial._Update();
            this.completeText.gameObject.SetActive(this.currentTutorial.finished);
        }
        else
        {
            this.DetermineTutorial();
            this.completeText.gameObject.SetActive(false);
        }
        bool flag = this.suggestTutorial != null;
        bool flag2 = this.currentTutorial != null;
        Vector2 anchoredPosition = this.suggestGroup.anchoredPosition;
        // Uses Lerp.Tween at rate 18 to slide the group toward x -350 while a suggestion exists
        // and back toward 0 otherwise; once near 0 it snaps to 0 and hides.
        anchoredPosition.x = Lerp.Tween(this.suggestGroup.anchoredPosition.x, (float)(flag ? -350 : 0), 18f);
        if (Mathf.Approximately(0f, anchoredPosition.x))
        {
            this.suggestGroup.gameObject.SetActive(false);
            anchoredPosition.x = 0f;
        }
        else
        {
            this.suggestGroup.gameObject.SetActive(true);
        }
        this.suggestGroup.anchoredPosition = anchoredPosition;
        // Start and cancel respond only when there is a suggestion and no running tutorial; while
        // a tutorial runs, abort is the only button shown.
        this.suggestStartButton.button.interactable = (flag && !flag2);
        this.suggestCancelButton.button.interactable = (flag && !flag2);
        this.tutorialAbortButton.button.interactable = flag2;
        this.suggestStartButton.gameObject.SetActive(!flag2);
        this.suggestCancelButton.gameObject.SetActive(!flag2);
        this.tutorialAbortButton.gameObject.SetActive(flag2);
        // The icon and name refresh only for indexes above 0; index 0 leaves the previous ones in
        // place.
        if (this.suggestIndex > 0)
        {
            this.suggestIcon.sprite = this.suggestTutorial.tutorialIcon;
            this.suggestText.text = StringTranslate.Translate(this.suggestTutorial.tutorialName);
        }
    }

    public void DetermineTutorial()
    {
    }

    public void OnSuggestStartButtonClick(int arg)
    {
        this.BeginTutorial(this.suggestIndex);
    }

    public void OnSuggestCancelButtonClick(int arg)
    {
        this.SuggestTutorial(0);
    }

    public void OnTutorialAbortClick(int arg)
    {
        this.CloseCurrentTutorial();
    }

    public void OnTutorialDoneClick(int arg)
    {
        this.CloseCurrentTutorial();
        // Closing also clears the suggestion, so the group slides back out.
        this.SuggestTutorial(0);
    }

    [UnityEngine.SerializeField]
    private RectTransform suggestGroup;

    [UnityEngine.SerializeField]
    private Image suggestIcon;

    [UnityEngine.SerializeField]
    private Text suggestText;

    [UnityEngine.SerializeField]
    private UIButton suggestStartButton;

    [UnityEngine.SerializeField]
    private UIButton suggestCancelButton;

    [UnityEngine.SerializeField]
    private UIButton tutorialAbortButton;

    [UnityEngine.SerializeField]
    private UIButton tutorialDoneButton;

    [UnityEngine.SerializeField]
    private Text completeText;

    public const int TU_BASIC_OP = 1;

    public UITutorial[] tutorials;

    public int currentIndex;

    public int suggestIndex;
}
