/*
 * Pause-menu panel that, on open, writes the current location and elapsed game time into stateText
 * and wires six buttons to resume, save or skip the prologue, load, options, end the game toward
 * the main menu, or quit. Each handler checks the shared locked flag first. Buttons five and six
 * set the flag before ending the game or the program, so further clicks are ignored. _OnOpen and
 * _OnClose clear it again.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIEscMenu : ManualBehaviour
{
	[SerializeField]
    private Text stateText;
	[SerializeField]
    private Button button1;
	[SerializeField]
    private Button button2;
	[SerializeField]
    private Button button3;
	[SerializeField]
    private Button button4;
	[SerializeField]
    private Button button5;
	[SerializeField]
    private Button button6;
	[SerializeField]
    private Text button2Text;
	/// <summary>
	/// Fixed-width template reused on every open: hours fill characters 0–3, minutes 5–6 and
	/// seconds 8–9, and the colons at 4 and 7 are never overwritten.
	/// </summary>
	private StringBuilder timeText;
    private bool locked;

    protected override void _OnRegEvent()
    {
        this.button1.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton1Click));
        this.button2.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton2Click));
        this.button3.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton3Click));
        this.button4.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton4Click));
        this.button5.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton5Click));
        this.button6.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton6Click));
    }

    protected override void _OnUnregEvent()
    {
        this.button1.onClick.RemoveAllListeners();
        this.button2.onClick.RemoveAllListeners();
        this.button3.onClick.RemoveAllListeners();
        this.button4.onClick.RemoveAllListeners();
        this.button5.onClick.RemoveAllListeners();
        this.button6.onClick.RemoveAllListeners();
    }
    
    protected override void _OnCreate()
    {
        this.timeText = new StringBuilder("0000:00:00", 12);
    }

    protected override void _OnOpen()
    {
        this.locked = false;
        // A translated fallback label is used when the player is neither on a planet nor at a
        // star; a planet name takes precedence over a star name.
        string text = "外太空".Translate();
        if (GameMain.localPlanet != null)
        {
            text = GameMain.localPlanet.displayName;
        }
        else if (GameMain.localStar != null)
        {
            text = GameMain.localStar.displayName;
        }
        double gameTime = GameMain.gameTime;
        // Truncates to whole seconds before splitting, e.g. 3725.7 becomes 3725, giving 1 hour, 2
        // minutes and 5 seconds.
        uint num = (uint)gameTime;
        uint num2 = num / 3600U;
        uint num3 = num / 60U % 60U;
        uint num4 = num % 60U;
        StringBuilderUtility.WriteUInt(this.timeText, 0, 4, num2, 2, ' ');
        StringBuilderUtility.WriteUInt(this.timeText, 5, 2, num3, 2, ' ');
        StringBuilderUtility.WriteUInt(this.timeText, 8, 2, num4, 2, ' ');
        // Trim removes any whitespace left at either end of the fixed-width fields.
        string text2 = this.timeText.ToString().Trim();
        this.stateText.text = "星区".Translate() + GameMain.data.gameDesc.clusterString + "\r\n" + text + " " + text2;
        UIRoot.instance.uiGame.canvasGroup.alpha = 1f;
        VFInput.ResetAllAxes();
        // The label follows guideRunning, the same flag OnButton2Click tests to choose between
        // skipping the prologue and opening the save window.
        this.button2Text.text = GameMain.data.guideRunning ? "跳过序幕".Translate() : "保存游戏".Translate();
    }

    protected override void _OnClose()
    {
        this.locked = false;
        UIRoot.instance.uiGame.canvasGroup.alpha = 1f;
    }

    private void OnButton1Click()
    {
        if (this.locked)
        {
            return;
        }
        GameMain.Resume();
    }

    private void OnButton2Click()
    {
        if (this.locked)
        {
            return;
        }
        if (GameMain.data.guideRunning)
        {
            DSPGame.StartGameSkipPrologue(GameMain.data.gameDesc);
            return;
        }
        UIRoot.instance.OpenSaveGameWindow();
    }

    private void OnButton3Click()
    {
        if (this.locked)
        {
            return;
        }
        UIRoot.instance.OpenLoadGameWindow();
    }

    private void OnButton4Click()
    {
        if (this.locked)
        {
            return;
        }
        UIRoot.instance.OpenOptionWindow();
    }

    private void OnButton5Click()
    {
        if (this.locked)
        {
            return;
        }
        // Locked before EndGame so a second click cannot call it again while the game is ending.
        this.locked = true;
        UIRoot.instance.backToMainMenu = true;
        DSPGame.EndGame();
    }

    private void OnButton6Click()
    {
        if (this.locked)
        {
            return;
        }
        // Same lock as button five, so ExitProgram is requested at most once per opening of the
        // menu.
        this.locked = true;
        DSPGame.ExitProgram();
    }
}
