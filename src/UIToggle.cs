/*
 * Wraps a UI Toggle and, each LateUpdate, shows the on or off sprite and activates onObjects or
 * offObjects to match its current state. isOn reads the toggle, and assigns it only when the value
 * differs.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggle : MonoBehaviour
{
    public bool isOn
    {
        get
        {
            return this.toggle.isOn;
        }
        set
        {
            if (value != this.toggle.isOn)
            {
                this.toggle.isOn = value;
            }
        }
    }

    void LateUpdate()
    {
        this.image.sprite = (this.toggle.isOn ? this.onSprite : this.offSprite);
        if (this.onObjects != null)
        {
            GameObject[] array = this.onObjects;
            for (int i = 0; i < array.Length; i++)
            {
                array[i].SetActive(this.toggle.isOn);
            }
        }
        if (this.offObjects != null)
        {
            GameObject[] array = this.offObjects;
            for (int i = 0; i < array.Length; i++)
            {
                array[i].SetActive(!this.toggle.isOn);
            }
        }
    }

    public RectTransform rectTransform;

    public Toggle toggle;

    public Image image;

    public Sprite onSprite;

    public Sprite offSprite;

    public GameObject[] onObjects;

    public GameObject[] offObjects;
}
