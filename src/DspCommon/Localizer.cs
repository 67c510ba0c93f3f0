/*
 * Localizes the UI element on its own GameObject by looking up stringKey. It checks for Text,
 * Image and RawImage in that order and uses only the first one found: Text gets the translated
 * string, while the images load a Sprite or Texture2D from Resources using the translation as the
 * path. It re-applies on enable and on each language change, and in edit mode on every Update.
 */
using GALRIDOR;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Localizer : MonoBehaviour
{
    public string stringKey;

    [Editable(false, false)]
    public string translation = string.Empty;

    Text text;

    Image image;

    RawImage rawImage;

    void OnEnable()
    {
        Localization.OnLanguageChange += OnLanguageChange;
        Refresh();
    }

    void OnDisable()
    {
        Localization.OnLanguageChange -= OnLanguageChange;
    }

    void Update()
    {
        if (!Application.isPlaying)
        {
            Refresh();
        }
    }

    void Refresh()
    {
        if (text == null)
        {
            text = GetComponent<Text>();
        }

        if (image == null)
        {
            image = GetComponent<Image>();
        }

        if (rawImage == null)
        {
            rawImage = GetComponent<RawImage>();
        }

        // A null key yields an empty string, and a key with no entry comes back unchanged.
        translation = stringKey.Translate();

        if (text != null)
        {
            text.text = translation;
            if (!Application.isPlaying)
            {
                // Toggling enabled off and on makes the component redraw in edit mode.
                text.enabled = false;
                text.enabled = true;
            }
        }
        else if (image != null)
        {
            image.sprite = Resources.Load<Sprite>(translation);
            if (!Application.isPlaying)
            {
                image.enabled = false;
                image.enabled = true;
            }
        }
        else if (rawImage != null)
        {
            rawImage.texture = Resources.Load<Texture2D>(translation);
            if (!Application.isPlaying)
            {
                rawImage.enabled = false;
                rawImage.enabled = true;
            }
        }
    }

    void OnLanguageChange(Language language)
    {
        Refresh();
    }
}
