/*
 * Shows a translated prefix followed by the full game version, with the Steam username on a second
 * line while a game is running outside the menu demo. The text is refreshed at Start, on every
 * language change and on enable. It is refreshed once more in the first Update after each enable
 * in which a real game is running, which picks up a game that starts after the text appeared.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVersionText : MonoBehaviour
{
    [SerializeField]
    private Text textComp;

    public string prefix;

    /// <summary>
    /// Cleared on each enable so Update adds the username once the game is running.
    /// </summary>
    private bool refreshed = false;

    private void Start()
    {
        this.Refresh();
        Localization.OnLanguageChange += OnLanguageChange;
    }

    private void OnLanguageChange(Language _)
    {
        Refresh();
    }

    private void OnDestroy()
    {
        Localization.OnLanguageChange -= OnLanguageChange;
    }

    private void OnEnable()
    {
        this.Refresh();
        this.refreshed = false;
    }

    private void Update()
    {
        if (!this.refreshed && GameMain.isRunning && !GameMain.instance.isMenuDemo)
        {
            this.refreshed = true;
            this.Refresh();
        }
    }

    private void Refresh()
    {
        if (this.textComp != null)
        {
            if (GameMain.isRunning && !GameMain.instance.isMenuDemo)
            {
                // Display version and username
                this.textComp.text = StringTranslate.Translate(this.prefix) + " " + GameConfig.gameVersion.ToFullString() + "\r\n" + STEAMX.username;
            }
            else
            {
                // Just display version
                this.textComp.text = StringTranslate.Translate(this.prefix) + " " + GameConfig.gameVersion.ToFullString();
            }
        }
    }

}
