/*
 * Runs a tutorial as a sequence of step objects, keeping only the step at stepIndex active. Each
 * update first asks the step whether it failed, and if so jumps to its failIndex; otherwise it
 * lets the step run and asks how many steps to advance. Running past the last step calls Finish,
 * which hides all steps and sets finished but leaves the component open.
 */
using UnityEngine;

public class UITutorial : ManualBehaviour
{
    public Sprite tutorialIcon;
    public string tutorialName;
    public UITutorialStep[] tutorialSteps;

    public bool finished { get; private set; }
    public int stepCount
    {
        get
        {
            return this.tutorialSteps.Length;
        }
    }

    public UITutorialStep currentStep
    {
        get
        {
            // Null whenever stepIndex is out of range, including the -1 that means no step.
            return this.stepIndex < 0 || this.stepIndex >= this.tutorialSteps.Length ? null : this.tutorialSteps[this.stepIndex];
        }
    }

    public void StepBegin(int index)
    {
        if(this.currentStep != null)
        {
            this.currentStep.gameObject.SetActive(false);
        }
        // An out-of-range index closes the tutorial instead, which is how a negative failIndex or
        // jump ends it.
        if (index >= 0 && index < this.tutorialSteps.Length)
        {
            this.stepIndex = index;
            this.currentStep.gameObject.SetActive(true);
            this.currentStep.OnBegin();
        }
        else
        {
            this._Close();
        }
    }

    /// <summary>
    /// Not serialized, so every instance starts at -1 rather than at a saved value.
    /// </summary>
    [System.NonSerialized]
    public int stepIndex = -1;

    protected override void _OnOpen()
    {
        this.finished = false;
        this.Begin();
    }

    protected override void _OnClose()
    {
        for (int i = 0; i < tutorialSteps.Length; i++)
        {
            this.tutorialSteps[i].gameObject.SetActive(false);
        }
        this.stepIndex = -1;
    }

    protected override void _OnUpdate()
    {
        UITutorialStep currentStep = this.currentStep;
        if (currentStep == null)
        {
            return;
        }
        if(currentStep.FailCheck())
        {
            currentStep.OnFail();
            this.StepBegin(currentStep.failIndex);
            return;
        }
        currentStep.OnUpdate();
        // A nonzero pass is an offset from the current step: at step 2 of 4, pass 1 moves to step
        // 3, while pass 2 reaches 4 and finishes.
        int pass = currentStep.PassCheck();
        if (pass != 0)
        {
            currentStep.OnPass(pass);
            int target = this.stepIndex + pass;
            if (target >= this.stepCount)
            {
                this.Finish();
                return;
            }
            this.StepBegin(target);
        }
    }

    public void Begin()
    {
        this.StepBegin(0);
    }

    public void Finish()
    {
        for(int i = 0; i < this.tutorialSteps.Length; i++)
        {
            this.tutorialSteps[i].gameObject.SetActive(false);
        }
        this.stepIndex = -1;
        this.finished = true;
    }
}
