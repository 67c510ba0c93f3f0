/*
 * Shows a stack of tutorial tip entries, reusing entries from a pool rather than always
 * instantiating new ones. PopupTutorialTip fills an entry for a tutorial and function id and keeps
 * it in entryShowed only if it ended up active. Each update tweens entry i toward height 26 × i,
 * so the remaining entries slide up when one leaves. RecycleTip moves an entry back to the pool,
 * and Determine closes the whole list when nothing is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITutorialTip : ManualBehaviour
{
    public UITutorialWindow tutorialWindow;

    [SerializeField]
    private UITutorialTipEntry entryPrefab;

    public List<UITutorialTipEntry> entryPool;

    public List<UITutorialTipEntry> entryShowed;

    private const float kEntryHeight = 26f;

    protected override void _OnCreate()
    {
        this.entryPool = new List<UITutorialTipEntry>();
        this.entryShowed = new List<UITutorialTipEntry>();
    }

    protected override void _OnDestroy()
    {
        this.entryPool = null;
        this.entryShowed = null;
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
        // Closes the shown entries from the back, so the loop stays valid if closing removes an
        // entry from entryShowed; then every pooled entry is destroyed.
        for (int i = this.entryShowed.Count - 1; i >= 0; i--)
        {
            this.entryShowed[i]._Close();
        }
        for (int j = 0; j < this.entryPool.Count; j++)
        {
            this.entryPool[j]._Destroy();
        }
        this.entryPool.Clear();
        this.entryShowed.Clear();
    }

    protected override void _OnUpdate()
    {
        int count = this.entryShowed.Count;
        for (int i = 0; i < this.entryShowed.Count; i++)
        {
            float target = UITutorialTip.kEntryHeight * i;
            UITutorialTipEntry uitutorialTipEntry = this.entryShowed[i];
            // The target y is 26 per slot, so slot 3 aims at 78; Lerp.Tween at rate 25 moves the
            // entry there over several frames.
            uitutorialTipEntry.y = Lerp.Tween(uitutorialTipEntry.y, target, 25f);
            uitutorialTipEntry._Update();
        }
    }

    public void Determine()
    {
        if (this.entryShowed.Count == 0)
        {
            this._Close();
        }
        else
        {
            this._Open();
        }
    }

    public void PopupTutorialTip(int tutorialId, int functionId, int color, ref string overrideText, bool forcePopup)
    {
        if (tutorialId == 0)
        {
            return;
        }
        TutorialProto tutorialProto = LDB.tutorial.Select(tutorialId);
        if (tutorialProto == null)
        {
            return;
        }
        // Without forcePopup, a function that already has a visible entry is not shown twice.
        if (!forcePopup)
        {
            for (int i = 0; i < this.entryShowed.Count; i++)
            {
                if (this.entryShowed[i].functionId == functionId)
                {
                    return;
                }
            }
        }
        if (!this.active)
        {
            this._Open();
        }
        int count = this.entryPool.Count;
        // An empty pool instantiates a new entry beside the prefab; otherwise the last pooled
        // entry is reused.
        if (count <= 0)
        {
            UITutorialTipEntry uitutorialTipEntry = Object.Instantiate<UITutorialTipEntry>(this.entryPrefab, this.entryPrefab.transform.parent);
            uitutorialTipEntry._Create();
            uitutorialTipEntry._Init(this.data);
            uitutorialTipEntry.x = 250f;
            // A new entry starts in the next free slot at x 250, so the tween only moves it when
            // the stack shifts.
            uitutorialTipEntry.y = (float)this.entryShowed.Count * UITutorialTip.kEntryHeight;
            uitutorialTipEntry.RefreshPos();
            uitutorialTipEntry.SetTutorialId(tutorialId, functionId, color, ref overrideText);
            // An entry that is still inactive after SetTutorialId goes back to the pool instead of
            // onto the stack.
            if (uitutorialTipEntry.active)
            {
                this.entryShowed.Add(uitutorialTipEntry);
            }
            else
            {
                this.entryPool.Add(uitutorialTipEntry);
            }
        }
        else
        {
            UITutorialTipEntry uitutorialTipEntry2 = this.entryPool[count - 1];
            this.entryPool.RemoveAt(count - 1);
            uitutorialTipEntry2.SetTutorialId(tutorialId, functionId, color, ref overrideText);
            uitutorialTipEntry2.x = 250f;
            uitutorialTipEntry2.y = (float)this.entryShowed.Count * UITutorialTip.kEntryHeight;
            uitutorialTipEntry2.RefreshPos();
            if (uitutorialTipEntry2.active)
            {
                this.entryShowed.Add(uitutorialTipEntry2);
            }
            else
            {
                this.entryPool.Add(uitutorialTipEntry2);
            }
        }
        base.transform.SetAsLastSibling();
        // The tutorial is unlocked in the game history on every popup, after the list is brought
        // to the front.
        GameMain.history.UnlockTutorial(tutorialId);
    }

    public void CloseTip(int tutorialId)
    {
        for (int i = 0; i < this.entryShowed.Count; i++)
        {
            // Matches only an entry whose tutorial id and function id both equal the given id, and
            // closes the first such entry.
            if (this.entryShowed[i].tutorialId == tutorialId && this.entryShowed[i].functionId == tutorialId)
            {
                this.entryShowed[i]._Close();
                break;
            }
        }
    }

    public void CloseFunctionTip(int functionId)
    {
        for (int i = 0; i < this.entryShowed.Count; i++)
        {
            // Closes only the first entry with this function id.
            if (this.entryShowed[i].functionId == functionId)
            {
                this.entryShowed[i]._Close();
                break;
            }
        }
    }

    public void RecycleTip(UITutorialTipEntry tip)
    {
        this.entryShowed.Remove(tip);
        this.entryPool.Add(tip);
    }
}
