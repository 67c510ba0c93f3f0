/*
 * Shows a tutorial name in a list row, translated before display.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITutorialListEntry : MonoBehaviour
{
    public void SetText(string text)
    {
        this.nameText.text = StringTranslate.Translate(text);
    }
    [SerializeField]
    private Text nameText;
}
