/*
 * Main-menu panel that wires nine buttons to new, continued, loaded and demo games, options,
 * credits, exiting and an update-log pop-up. A shared locked flag gates the buttons and is cleared
 * on each open. Handlers that start a game, leave for galaxy selection or quit set the flag, so
 * further clicks are ignored. UpdateLogText rebuilds the pop-up on each toggle: it assembles one
 * Text block per version from the serialized updateLogs entries and lays out pooled Text and
 * RawImage copies down a scrolling content rect. _OnUpdate hides the pop-up on E or Escape and
 * snaps its scroll position to whole units.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMainMenu : ManualBehaviour
{
	[SerializeField]
	private Button newGameButton;
	[SerializeField]
	private Button continueButton;
	[SerializeField]
	private Button demoButton;
	[SerializeField]
	private Button loadGameButton;
	[SerializeField]
	private Button galaxyButton;
	[SerializeField]
	private Button optionsButton;
	[SerializeField]
	private Button creditsButton;
	[SerializeField]
	private Button exitButton;
	[SerializeField]
	private Button updatelogButton;
	[SerializeField]
	private GameObject updatelogGroup;
	[SerializeField]
	private RectTransform updatelogContent;
	[SerializeField]
	private Text updatelogText;
	[SerializeField]
	private RawImage updatelogPic;
	/// <summary>
	/// Pool of Text copies indexed by version position; it is sized to versionList.Count on the
	/// first build and reused afterwards, and slot 0 is never filled.
	/// </summary>
	private Text[] updatelogTexts;
	/// <summary>
	/// Pool of picture copies shared by all versions, grown on demand and indexed in order of
	/// appearance during a build.
	/// </summary>
	private List<RawImage> updatelogPics;
	[SerializeField]
	private UpdateLog[] updateLogs;
	private bool locked;

    protected override void _OnRegEvent()
    {
        this.newGameButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnNewGameButtonClick));
		this.continueButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnContinueButtonClick));
		this.demoButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnDemoButtonClick));
		this.loadGameButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnLoadGameButtonClick));
		this.galaxyButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnGalaxyButtonClick));
		this.optionsButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnOptionsButtonClick));
		this.creditsButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnCreditsButtonClick));
		this.exitButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnExitButtonClick));
		this.updatelogButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnUpdateLogButtonClick));
    }

    protected override void _OnUnregEvent()
    {
        this.newGameButton.onClick.RemoveAllListeners();
		this.continueButton.onClick.RemoveAllListeners();
		this.demoButton.onClick.RemoveAllListeners();
		this.loadGameButton.onClick.RemoveAllListeners();
		this.galaxyButton.onClick.RemoveAllListeners();
		this.optionsButton.onClick.RemoveAllListeners();
		this.creditsButton.onClick.RemoveAllListeners();
		this.exitButton.onClick.RemoveAllListeners();
		this.updatelogButton.onClick.RemoveAllListeners();
    }
    
    protected override void _OnOpen()
    {
        this.locked = false;
		// Enabled when either the auto-save or the last-exit save exists, the two saves
		// OnContinueButtonClick can load.
		this.continueButton.interactable = (GameSave.SaveExist(GameSave.AutoSave0) || GameSave.SaveExist(GameSave.LastExit));
    }

	private void OnNewGameButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        // The galaxy selection opens before this panel closes. The lock set afterwards holds until
        // the next _OnOpen clears it.
        UIRoot.instance.galaxySelect._Open();
        _Close();
        this.locked = true;
	}

	private void OnContinueButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        // The last-exit save wins over the auto-save when both exist; if neither exists nothing
        // happens and the menu stays unlocked.
        if (GameSave.SaveExist(GameSave.LastExit))
        {
            DSPGame.StartGame(GameSave.LastExit);
            this.locked = true;
            return;
        }
        if (GameSave.SaveExist(GameSave.AutoSave0))
        {
            DSPGame.StartGame(GameSave.AutoSave0);
            this.locked = true;
        }
	}

	private void OnDemoButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        DSPGame.StartDemoGame(1);
        this.locked = true;
	}

	private void OnLoadGameButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        UIRoot.instance.OpenLoadGameWindow();
	}

	private void OnGalaxyButtonClick()
    {
	}

	private void OnOptionsButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        UIRoot.instance.OpenOptionWindow();
	}

	private void OnCreditsButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        UIRoot.instance.OpenCreditsScreen();
	}

	private void OnExitButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        DSPGame.ExitProgram();
        this.locked = true;
	}

	private void OnUpdateLogButtonClick()
    {
        if (this.locked)
        {
            return;
        }
        // The text is rebuilt on every click, including the click that hides the group.
        this.UpdateLogText();
        this.updatelogGroup.SetActive(!this.updatelogGroup.activeSelf);
	}

	private void UpdateLogText()
    {
        int num = GlobalObject.versionList.Count;
        if (this.updatelogTexts == null)
        {
            this.updatelogTexts = new Text[num];
        }
        if (this.updatelogPics == null)
        {
            this.updatelogPics = new List<RawImage>();
        }
        // Every pooled Text and picture is hidden first, so only those reused in this pass end up
        // visible.
        foreach (Text text in this.updatelogTexts)
        {
            if (text != null)
            {
                text.gameObject.SetActive(false);
            }
        }
        foreach (RawImage rawImage in this.updatelogPics)
        {
            if (rawImage != null)
            {
                rawImage.gameObject.SetActive(false);
            }
        }
        // num2 is the running vertical offset of the next version block, starting 16 units below
        // the top of the content.
        int num2 = 16;
        float x = this.updatelogText.rectTransform.anchoredPosition.x;
        float x2 = this.updatelogText.rectTransform.sizeDelta.x;
        int num3 = 0;
        // Walks from the last version down to index 1. Version j shows entries whose build is
        // above version j-1's build and at most its own. E.g. builds 100, 120, 150 give j=2 builds
        // 121–150 and j=1 builds 101–120, so entries at or below the first version's build never
        // appear.
        for (int j = GlobalObject.versionList.Count - 1; j > 0; j--)
        {
            int offset = num2;
            int build = GlobalObject.versionList[j - 1].Build;
            int build2 = GlobalObject.versionList[j].Build;
            string text2 = string.Empty;
            text2 += string.Format("<b><color=\"#ffee00\">[Version {0}]</color></b>\r\n", GlobalObject.versionList[j].ToFullString());
            // Four categories, UpdateLogType values 0 to 3, each headed by the enum's name. A
            // category's text is appended only when num4 counted at least one matching entry, so
            // empty categories leave no header.
            for (int i = 0; i <= 3; i++)
            {
                UpdateLogType updateLogType = (UpdateLogType)i;
                string text3 = string.Format("   <b><color=\"#ffee00\">{0}:</color></b>\r\n", updateLogType);
                int num4 = 0;
                for (int k = 0; k < this.updateLogs.Length; k++)
                {
                    UpdateLog updateLog = this.updateLogs[k];
                    int num5 = 0;
                    while (num5 < updateLog.logs.Length)
                    {
                        if (updateLog.logs[num5].type == updateLogType && updateLog.logs[num5].build > build && updateLog.logs[num5].build <= build2)
                        {
                            num4++;
                            text3 += "      -  ";
                            // Chinese uses log; any other language uses logEn, falling back to log
                            // when logEn is empty.
                            if (Localization.language == Language.zhCN)
                            {
                                text3 += updateLog.logs[num5].log;
                            }
                            else if (string.IsNullOrEmpty(updateLog.logs[num5].logEn))
                            {
                                text3 += updateLog.logs[num5].log;
                            }
                            else
                            {
                                text3 += updateLog.logs[num5].logEn;
                            }
                            text3 += "\r\n";
                            if (updateLog.logs[num5].picture != null)
                            {
                                // num3 indexes the picture pool across the whole pass, so a new
                                // copy is made only when this pass needs more pictures than the
                                // pool holds.
                                if (this.updatelogPics.Count <= num3)
                                {
                                    this.updatelogPics.Add(Instantiate<RawImage>(this.updatelogPic, this.updatelogPic.transform.parent));
                                }
                                float num6 = (float)updateLog.logs[num5].picture.width;
                                float num7 = (float)updateLog.logs[num5].picture.height;
                                // Wider pictures are scaled down to 400 units wide with the aspect
                                // ratio kept, e.g. 800×300 gives a factor of 2 and 400×150;
                                // narrower pictures keep their size.
                                if (num6 > 400f)
                                {
                                    float num8 = num6 / 400f;
                                    num6 /= num8;
                                    num7 /= num8;
                                    num7 = (float)Mathf.Round(num7);
                                }
                                RawImage rawImage2 = this.updatelogPics[num3];
                                rawImage2.texture = updateLog.logs[num5].picture;
                                rawImage2.rectTransform.sizeDelta = new Vector2(num6, num7);
                                // Pictures stack downward from the top of their version block,
                                // each 10 units below the previous. offset is local, so only the
                                // text height, not the pictures, advances num2.
                                rawImage2.rectTransform.anchoredPosition = new Vector2(-20f, (float)(-(float)offset));
                                offset += Mathf.RoundToInt(num7 + 10f);
                                rawImage2.gameObject.SetActive(true);
                                num3++;
                            }
                        }
                        num5++;
                    }
                }
                if (num4 > 0)
                {
                    text2 += text3;
                }
            }
            text2 += "\r\n";
            if (this.updatelogTexts[j] == null)
            {
                this.updatelogTexts[j] = UnityEngine.Object.Instantiate<Text>(this.updatelogText, this.updatelogText.transform.parent);
            }
            this.updatelogTexts[j].gameObject.SetActive(true);
            this.updatelogTexts[j].text = text2;
            // Block height is the rendered text height plus 2; num2 advances by it to set where
            // the next version starts.
            int num9 = (int)this.updatelogTexts[j].preferredHeight + 2;
            this.updatelogTexts[j].rectTransform.anchoredPosition = new Vector2(x, (float)(-(float)num2));
            this.updatelogTexts[j].rectTransform.sizeDelta = new Vector2(x2, (float)num9);
            num2 += num9;
        }
        // Content height spans all blocks plus a 21-unit margin so the scroll area reaches the
        // last one.
        this.updatelogContent.sizeDelta = new Vector2(this.updatelogContent.sizeDelta.x, (float)(num2 + 21));
        System.GC.Collect();
	}

    protected override void _OnUpdate()
    {
        // E hides the pop-up directly, without going through the locked check or the toggle.
        if (Input.GetKeyDown(KeyCode.E))
        {
            this.updatelogGroup.SetActive(false);
        }
        if (VFInput.escape)
        {
            // Escape is consumed through VFInput.UseEscape and hides the pop-up whether or not it
            // was open.
            VFInput.UseEscape();
            this.updatelogGroup.SetActive(false);
        }
        if (this.updatelogGroup.activeSelf)
        {
            // While visible, the scroll position is rounded to whole units every frame, so the
            // content is never placed at a fractional offset.
            this.updatelogContent.anchoredPosition = new Vector2(Mathf.Round(this.updatelogContent.anchoredPosition.x), Mathf.Round(this.updatelogContent.anchoredPosition.y));
        }
    }
}
