/*
 * Base class for one tutorial step. The default hooks do nothing, FailCheck never fails, and
 * PassCheck returns 0, so a plain step never advances.
 */
using UnityEngine;

public abstract class UITutorialStep : MonoBehaviour
{
    public UITutorial tutorial;
    public int progress;
    public int progressMax;
    public int failIndex;
    public virtual void OnBegin()
    {
    }

    public virtual void OnPass(int passCode)
    {
    }

    public virtual void OnFail()
    {
    }

    public virtual bool FailCheck()
    {
        return false;
    }

    public virtual void OnUpdate()
    {
    }

    public virtual int PassCheck()
    {
        return 0;
    }
}
