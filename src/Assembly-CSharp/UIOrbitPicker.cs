/*
 * Runs a row of orbit buttons made from a prototype. UpdateEnables grows the list up to the orbit
 * cursor, shows and enables the buttons, and reapplies the highlight. A click raises
 * onOrbitButtonClick and then moves the selection, and the edit button raises onOrbitEditClick.
 * Calling RegInnerEvents twice without UnregInnerEvents would attach the edit handler twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIOrbitPicker : MonoBehaviour
{
	public int orbitId
	{
		get
		{
			return this._orbitId;
		}
		set
		{
			// Highlights only the button whose index equals value; an id past the list highlights
			// none.
			this._orbitId = value;
			for (int i = 0; i < this.orbitButtons.Count; i++)
			{
				this.orbitButtons[i].highlighted = (i == value);
			}
		}
	}

	public void RegInnerEvents()
	{
		this.editButton.onClick += this.OnEditButtonClick;
	}

	public void UnregInnerEvents()
	{
		this.editButton.onClick -= this.OnEditButtonClick;
	}

	// a button for "no orbit" and one for each orbit slot of the swarm in a row after it, clickable where the orbit is enabled
	public void UpdateEnables(SailOrbit[] orbits, int orbitCursor)
	{
		// Even when the cursor is 0, the no-orbit button is still shown.
		int count = Math.Max(orbitCursor, 1);
		this.orbitButtonProto.gameObject.SetActive(false);
		// Buttons are only ever created here; the loop below hides those past the count.
		while (this.orbitButtons.Count < count)
		{
			UIButton button = UnityEngine.Object.Instantiate<UIButton>(this.orbitButtonProto, this.orbitButtonProto.transform.parent);
			// Button i sits 40 units times i to the right of the prototype and carries i as data,
			// which the click handler receives as the orbit id.
			button.gameObject.name = "orbit-" + this.orbitButtons.Count.ToString();
			((RectTransform)button.transform).anchoredPosition = ((RectTransform)this.orbitButtonProto.transform).anchoredPosition + new Vector2(40f * (float)this.orbitButtons.Count, 0f);
			button.data = this.orbitButtons.Count;
			button.onClick += this.OnOrbitButtonClick;
			this.orbitButtons.Add(button);
		}
		for (int i = 0; i < this.orbitButtons.Count; i++)
		{
			// With cursor 3, orbit 1 enabled and orbit 2 disabled, buttons 0 and 1 are clickable
			// and button 2 is not; button 0 is always clickable.
			bool enabled = i == 0 || (i < count && orbits != null && orbits[i].id == i && orbits[i].enabled);
			this.orbitButtons[i].gameObject.SetActive(i < count);
			this.orbitButtons[i].button.interactable = enabled;
		}
		// Reassigning reapplies the highlight to buttons created above.
		this.orbitId = this._orbitId;
	}

	private void OnOrbitButtonClick(int id)
	{
		if (this.onOrbitButtonClick != null)
		{
			this.onOrbitButtonClick(id);
		}
		// Listeners run while orbitId still holds the previous selection.
		this.orbitId = id;
	}

	private void OnEditButtonClick(int data)
	{
		if (this.onOrbitEditClick != null)
		{
			this.onOrbitEditClick();
		}
	}

	public UIButton orbitButtonProto;

	public UIButton editButton;

	private List<UIButton> orbitButtons = new List<UIButton>();

	private int _orbitId;

	public event Action<int> onOrbitButtonClick;

	public event Action onOrbitEditClick;
}
