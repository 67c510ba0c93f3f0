/*
 * Describes one input binding and renders it as readable text for display. A binding is a key or
 * scroll-wheel code, a bit mask of held modifiers and a gesture kind. Codes below 1000 are Unity
 * KeyCode values, and codes from 1000 up are extra inputs that KeyCode lacks, here the two scroll
 * directions. ToString builds the label in a fixed order: gesture prefix, modifiers, key name,
 * then a drag suffix, with localized parts passed through Translate.
 */
using System;
using UnityEngine;

[Serializable]
public struct CombineKey
{
	public int keyCode;

	/// <summary>
	/// Bit mask of SHIFT_COMB, CTRL_COMB and ALT_COMB; e.g. 3 means Shift and Ctrl together, and 0
	/// means no modifier.
	/// </summary>
	public byte modifier;

	public ECombineKeyAction action;

    public const byte SHIFT_COMB = 1;
    public const byte CTRL_COMB = 2;
    public const byte ALT_COMB = 4;

    /// <summary>
    /// isKeyCodeEnum compares against the literal 1000, so changing this constant alone does not
    /// move the split between KeyCode values and extra codes.
    /// </summary>
    private const int OTHER_KEY_BEGIN_INDEX = 1000;
    public const int SCROLL_UP = 1001;
    public const int SCROLL_DOWN = 1002;

    public bool isKeyCodeEnum
    {
        get
        {
            if (keyCode < 1000)
                return true;
            return false;
        }

    }
    /// <summary>
    /// Reads as KeyCode 0 (None) for codes of 1000 and above, so a switch on it falls to the None
    /// case. The setter stores the enum value without a range check.
    /// </summary>
    public KeyCode _keyCode 
    {
        get
        {
            if(isKeyCodeEnum == true)
            {
                return (KeyCode)keyCode;
            }
            return (KeyCode)0;
        }
        set
        {
            keyCode = (int)value;
        }
    }

    /// <summary>
    /// Double-click and long-press are written before the modifiers, while drag is appended at the
    /// very end. For example, modifier 5 with Mouse0 and Drag yields "Shift + Alt + ", then the
    /// translated left-button name, then the translated drag word.
    /// </summary>
    public override string ToString()
    {
        string actionStr = string.Empty;
        string tempEnd = string.Empty;
        if (action == ECombineKeyAction.DoubleClick)
        {
            actionStr += "双击".Translate();
        }
        else if (action == ECombineKeyAction.LongPress)
        {
            actionStr += "长按".Translate();
        }
        else if (action == ECombineKeyAction.Drag)
        {
            tempEnd += "拖动".Translate();
        }
        if ((modifier & SHIFT_COMB) > 0)
        {
            actionStr += "Shift + ";
        }
        if ((modifier & CTRL_COMB) > 0)
        {
            actionStr += "Ctrl + ";
        }
        if ((modifier & ALT_COMB) > 0)
        {
            actionStr += "Alt + ";
        }

        // Scroll codes return early because casting them to KeyCode would give None in the switch
        // below.
        if (keyCode == SCROLL_UP)
        {
            actionStr += "鼠标滚轮上滚".Translate();
            return actionStr + tempEnd;
        }
        else if (keyCode == SCROLL_DOWN)
        {
            actionStr += "鼠标滚轮下滚".Translate();
            return actionStr + tempEnd;
        }

        // Listed keys get a fixed glyph or a translated name, and left and right modifier keys
        // share one label. Some punctuation keys show their shifted glyph, e.g. Equals as + and
        // Comma as <. Any other key falls back to the enum's own name, e.g. F5.
        switch (_keyCode)
        {
            case KeyCode.Return:
                actionStr += "Enter";
                break;
            case KeyCode.Space:
                actionStr += "空格键".Translate();
                break;
            case KeyCode.Keypad0:
                actionStr += "小键盘0".Translate();
                break;
            case KeyCode.Keypad1:
                actionStr += "小键盘1".Translate();
                break;
            case KeyCode.Keypad2:
                actionStr += "小键盘2".Translate();
                break;
            case KeyCode.Keypad3:
                actionStr += "小键盘3".Translate();
                break;
            case KeyCode.Keypad4:
                actionStr += "小键盘4".Translate();
                break;
            case KeyCode.Keypad5:
                actionStr += "小键盘5".Translate();
                break;
            case KeyCode.Keypad6:
                actionStr += "小键盘6".Translate();
                break;
            case KeyCode.Keypad7:
                actionStr += "小键盘7".Translate();
                break;
            case KeyCode.Keypad8:
                actionStr += "小键盘8".Translate();
                break;
            case KeyCode.Keypad9:
                actionStr += "小键盘9".Translate();
                break;
            case KeyCode.KeypadPeriod:
                actionStr += "小键盘.".Translate();
                break;
            case KeyCode.KeypadDivide:
                actionStr += "小键盘/".Translate();
                break;
            case KeyCode.KeypadMultiply:
                actionStr += "小键盘*".Translate();
                break;
            case KeyCode.KeypadMinus:
                actionStr += "小键盘-".Translate();
                break;
            case KeyCode.KeypadPlus:
                actionStr += "小键盘+".Translate();
                break;
            case KeyCode.KeypadEquals:
                actionStr += "小键盘=".Translate();
                break;
            case KeyCode.KeypadEnter:
                actionStr += "小键盘Enter".Translate();
                break;
            case KeyCode.UpArrow:
                actionStr += "↑";
                break;
            case KeyCode.DownArrow:
                actionStr += "↓";
                break;
            case KeyCode.LeftArrow:
                actionStr += "←";
                break;
            case KeyCode.RightArrow:
                actionStr += "→";
                break;
            case KeyCode.Minus:
                actionStr += "-";
                break;
            case KeyCode.Equals:
                actionStr += "+";
                break;
            case KeyCode.LeftBracket:
                actionStr += "{";
                break;
            case KeyCode.RightBracket:
                actionStr += "}";
                break;
            case KeyCode.Comma:
                actionStr += "<";
                break;
            case KeyCode.Period:
                actionStr += ">";
                break;
            case KeyCode.Mouse0:
                actionStr += "鼠标左键".Translate();
                break;
            case KeyCode.Mouse1:
                actionStr += "鼠标右键".Translate();
                break;
            case KeyCode.Mouse2:
                actionStr += "鼠标中键".Translate();
                break;
            case KeyCode.LeftShift:
                actionStr += "Shift";
                break;
            case KeyCode.RightShift:
                actionStr += "Shift";
                break;
            case KeyCode.LeftControl:
                actionStr += "Ctrl";
                break;
            case KeyCode.RightControl:
                actionStr += "Ctrl";
                break;
            case KeyCode.LeftAlt:
                actionStr += "Alt";
                break;
            case KeyCode.RightAlt:
                actionStr += "Alt";
                break;
            // Also reached for KeyCode.None, which prints as None.
            default:
                actionStr += _keyCode.ToString();
                break;
        }

        return actionStr + tempEnd;
    }
}
