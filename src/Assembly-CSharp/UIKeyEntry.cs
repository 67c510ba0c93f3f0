/*
 * Shows one built-in key binding as a row with the translated function name and the key. The row
 * is placed 42 units lower per index, with index 0 at the top.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIKeyEntry : MonoBehaviour
{
	public void SetEntry(int _index, BuiltinKey _builtinKey)
	{
		this.index = _index;
		this.builtinKey = _builtinKey;
		this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, (float)(-42 * _index));
		this.RefreshTranslate();
	}

	/// <summary>
	/// Can be called again later to re-read the name's translation and the key text.
	/// </summary>
	public void RefreshTranslate()
	{
		this.functionText.text = this.builtinKey.name.Translate();
		this.keyText.text = this.builtinKey.key.ToString();
	}

	[SerializeField]
	private RectTransform rectTrans;

	[SerializeField]
	private Text functionText;

	[SerializeField]
	private Text keyText;

	[NonSerialized]
	public int index;

	[NonSerialized]
	public BuiltinKey builtinKey;
}
