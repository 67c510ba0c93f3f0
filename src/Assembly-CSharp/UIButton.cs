/*
 * Adds to a Unity Button an int payload passed to onClick and onRightClick, a delayed hover tip,
 * and colour transitions. Init hooks the Button once, whichever comes first: Awake or an earlier
 * explicit call. Each LateUpdate adds hover time until tips.delay is reached, then creates the
 * tip. It also recolours every transition target: highlight overrides hover, and hover applies
 * only while the Button is interactable or absent.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
	public enum TipLevel
	{
		Normal,
		Juicy
	}

	[Serializable]
	public class TipSettings
	{
		public TipLevel level;

		public int itemId;

		public int corner;

		public float delay;

		public Vector2 offset;

		public int width;

		public string tipTitle;

		public string tipText;
	}

	[Serializable]
	public class Transition
	{
		public Graphic target;

		public Color normalColor = Color.white;

		public Color mouseoverColor = Color.white;

		public Color pressedColor = Color.white;

		public Color highlightColor = Color.white;
	}

	private void Awake()
	{
		this.Init();
	}

	public void Init()
	{
		// The flag stops the click listener from being added twice when Init runs before Awake.
		if (this.inited)
		{
			return;
		}
		this.inited = true;
		if (this.button == null)
		{
			this.button = base.GetComponent<Button>();
		}
		if (this.button != null)
		{
			this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonClick));
		}
	}

	private void OnButtonClick()
	{
		if (this.onClick != null)
		{
			this.onClick(this.data);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Right clicks are caught here because Button's onClick reacts only to the left button.
		if (eventData.button == PointerEventData.InputButton.Right && this.onRightClick != null)
		{
			this.onRightClick(this.data);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.isPointerEnter = true;
		// Each entry restarts the delay from zero.
		this.enterTime = 0f;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.isPointerEnter = false;
		this.CloseTip();
	}

	private void OnDisable()
	{
		this.isPointerEnter = false;
		this.CloseTip();
	}

	public bool tipShowing
	{
		get
		{
			return this.tip != null;
		}
	}

	public void UpdateTip()
	{
		if (this.tip != null)
		{
			// Refreshes a tip that is already showing; it never creates one.
			this.tip.SetTip(this.tips.level == UIButton.TipLevel.Juicy, this.TipTitle(), this.tips.tipText, this.tips.corner, this.tips.offset, this.tips.width, base.transform);
		}
	}

	private string TipTitle()
	{
		// An itemId above 0 makes the item's name the title, overriding tipTitle.
		return (this.tips.itemId > 0) ? LDB.ItemName(this.tips.itemId) : this.tips.tipTitle;
	}

	public void CloseTip()
	{
		if (this.tip != null)
		{
			UnityEngine.Object.Destroy(this.tip.gameObject);
			this.tip = null;
		}
	}

	public void LateUpdate()
	{
		// Time counts only while there is a title or text to show. With delay 0.5, the tip appears
		// on the first frame where the summed deltaTime reaches 0.5.
		if (this.isPointerEnter && this.tip == null && (!string.IsNullOrEmpty(this.TipTitle()) || !string.IsNullOrEmpty(this.tips.tipText)))
		{
			this.enterTime += Time.deltaTime;
			if (this.enterTime >= this.tips.delay)
			{
				this.tip = UIButtonTip.Create(this.tips.level == UIButton.TipLevel.Juicy, this.TipTitle(), this.tips.tipText, this.tips.corner, this.tips.offset, this.tips.width, base.transform);
			}
		}
		if (this.transitions == null)
		{
			return;
		}
		// A UIButton with no Button counts as interactable.
		bool flag = this.button == null || this.button.interactable;
		for (int i = 0; i < this.transitions.Length; i++)
		{
			UIButton.Transition transition = this.transitions[i];
			if (transition != null && transition.target != null)
			{
				transition.target.color = (this.highlighted ? transition.highlightColor : ((this.isPointerEnter && flag) ? transition.mouseoverColor : transition.normalColor));
			}
		}
	}

	public Button button;

	public int data;

	public bool highlighted;

	public bool updating;

	public TipSettings tips = new TipSettings();

	public Transition[] transitions = new Transition[0];


	public Action<int> onClick;

	public Action<int> onRightClick;

	private bool isPointerEnter;

	private float enterTime;

	/// <summary>
	/// Non-null only while the tip object exists; CloseTip destroys it and clears this field.
	/// </summary>
	private UIButtonTip tip;

	private bool inited;
}
