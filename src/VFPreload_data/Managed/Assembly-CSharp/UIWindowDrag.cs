/*
 * Makes a UI panel draggable and moves it with a springy, eased motion, while keeping it on screen
 * and bringing it to the front when clicked. Pointer-down and pointer-up entries on `dragTrigger`
 * record where a drag starts. `Update` turns the mouse offset into a wanted position, eases the
 * shown position toward it, and pushes the wanted position back inside the screen using the
 * corners of `refTrans`. The shown position is rounded to whole units, and the motion stops once
 * the two positions nearly match.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIWindowDrag : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
{
	private void OnEnable()
	{
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener(new UnityAction<BaseEventData>(this.OnPointerDown));
		// These entries are added on each enable and removed by `triggers.Clear()` in `OnDisable`,
		// so they never pile up.
		this.dragTrigger.triggers.Add(entry);
		EventTrigger.Entry entry2 = new EventTrigger.Entry();
		entry2.eventID = EventTriggerType.PointerUp;
		entry2.callback.AddListener(new UnityAction<BaseEventData>(this.OnPointerUp));
		this.dragTrigger.triggers.Add(entry2);
		// Both transforms default to this object, so the panel moves itself and is measured by its
		// own bounds.
		if (this.dragTrans == null)
		{
			this.dragTrans = (base.transform as RectTransform);
		}
		if (this.refTrans == null)
		{
			this.refTrans = (base.transform as RectTransform);
		}
	}

	private void OnDisable()
	{
		// This clears every trigger on `dragTrigger`, not only the two added in `OnEnable`.
		this.dragTrigger.triggers.Clear();
		this.mouseDown = false;
		this.dragMouseBegin = Vector2.zero;
		this.dragPositionBegin = Vector2.zero;
		this.prevMouseDelta = Vector2.zero;
		this.mouseAveVel = Vector2.zero;
		// A disable during an eased move snaps straight to the target, so the panel does not
		// reappear in the middle of the slide.
		if (this.moving)
		{
			this.dragPositionCurrent = this.dragPositionWanted;
			this.dragTrans.anchoredPosition = new Vector2(Mathf.Round(this.dragPositionCurrent.x), Mathf.Round(this.dragPositionCurrent.y));
			this.moving = false;
		}
		this.pointerIn = false;
	}

	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.pointerIn = false;
		}
	}

	private void OnPointerDown(BaseEventData eventData)
	{
		this.mouseDown = true;
		this.dragMouseBegin = Input.mousePosition;
		this.dragPositionBegin = this.dragTrans.anchoredPosition;
		this.dragPositionWanted = this.dragTrans.anchoredPosition;
		this.dragPositionCurrent = this.dragPositionWanted;
		this.prevMouseDelta = Vector2.zero;
	}

	private void OnPointerUp(BaseEventData eventData)
	{
		this.mouseDown = false;
		this.dragMouseBegin = Vector2.zero;
		this.dragPositionBegin = Vector2.zero;
		this.prevMouseDelta = Vector2.zero;
	}

	public bool dragging { get; private set; }

	private void BringToFront()
	{
		// The panel only moves if it is not already the last sibling, so `BlingBling` runs only on
		// a real reorder.
		int childCount = base.transform.parent.childCount;
		int siblingIndex = base.transform.GetSiblingIndex();
		if (siblingIndex < childCount - 1)
		{
			base.transform.SetAsLastSibling();
			this.BlingBling();
		}
	}

	private void BlingBling()
	{
	}

	private void Update()
	{
		if (this.mouseDown)
		{
			// This catches a release that arrived without a pointer-up event. The rest of this
			// frame still runs with the last offset.
			if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
			{
				this.mouseDown = false;
			}
			Vector2 mouseDelta = (Vector2)Input.mousePosition - this.dragMouseBegin;
			// The offset is measured as |x| + |y| against `dragThreshold`: with the default of 4,
			// an offset of (3, 2) sums to 5 and starts dragging. `dragging` then stays true until
			// the button is released.
			if (Mathf.Abs(mouseDelta.x) + Mathf.Abs(mouseDelta.y) > (float)this.dragThreshold)
			{
				this.dragging = true;
			}
			if (this.dragging)
			{
				this.dragPositionWanted = this.dragPositionBegin + mouseDelta;
				this.moving = true;
			}
			// `mouseAveVel` tracks the per-frame change of the mouse offset, eased by `Lerp.Tween`
			// with a factor of 20.
			this.mouseAveVel = Lerp.Tween(this.mouseAveVel, mouseDelta - this.prevMouseDelta, 20f);
			this.prevMouseDelta = mouseDelta;
		}
		else
		{
			this.dragging = false;
			this.dragMouseBegin = Vector2.zero;
			this.dragPositionBegin = Vector2.zero;
			this.mouseAveVel = Lerp.Tween(this.mouseAveVel, Vector2.zero, 20f);
		}
		if (this.moving)
		{
			// The target is pushed ahead by velocity × `spring` before the shown position eases
			// toward it, then pulled back by 30%, so it settles 0.7 × velocity × `spring` ahead,
			// which gives an overshoot.
			this.dragPositionWanted += this.mouseAveVel * this.spring;
			this.dragPositionCurrent = Lerp.Tween(this.dragPositionCurrent, this.dragPositionWanted, this.damping * 100f);
			this.dragPositionWanted -= this.mouseAveVel * this.spring * 0.3f;
			// The transform is moved to the wanted position for a moment so the screen corners
			// below describe where the panel is heading.
			this.dragTrans.anchoredPosition = this.dragPositionWanted;
			Vector3 minWorld = this.refTrans.TransformPoint(this.refTrans.rect.min);
			Vector3 maxWorld = this.refTrans.TransformPoint(this.refTrans.rect.max);
			Vector2 minScreen = UIRoot.WorldToScreenPoint(minWorld);
			Vector2 maxScreen = UIRoot.WorldToScreenPoint(maxWorld);
			// On each axis, a corner past the left or bottom edge pushes the target in by the
			// overshoot, and otherwise a corner past the right or top edge pulls it back.
			if (minScreen.x < 0f)
			{
				this.dragPositionWanted.x = this.dragPositionWanted.x + -minScreen.x * 1f;
			}
			else if (maxScreen.x > (float)Screen.width)
			{
				this.dragPositionWanted.x = this.dragPositionWanted.x - (maxScreen.x - (float)Screen.width) * 1f;
			}
			if (minScreen.y < 0f)
			{
				this.dragPositionWanted.y = this.dragPositionWanted.y + -minScreen.y * 1f;
			}
			else if (maxScreen.y > (float)Screen.height)
			{
				this.dragPositionWanted.y = this.dragPositionWanted.y - (maxScreen.y - (float)Screen.height) * 1f;
			}
			// The move ends once the squared gap is below 0.1, so the panel stays still after it
			// settles.
			if ((this.dragPositionCurrent - this.dragPositionWanted).sqrMagnitude < 0.1f)
			{
				this.moving = false;
			}
			// The position is rounded to whole units so that the UI is not drawn at fractional
			// positions.
			this.dragTrans.anchoredPosition = new Vector2(Mathf.Round(this.dragPositionCurrent.x), Mathf.Round(this.dragPositionCurrent.y));
		}
		else
		{
			this.mouseAveVel = Vector2.zero;
		}
		// A press of either button while the pointer is over the panel brings the panel to the
		// front.
		if (this.pointerIn && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
		{
			this.BringToFront();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.pointerIn = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.pointerIn = false;
	}

	public EventTrigger dragTrigger;

	public RectTransform dragTrans;

	public RectTransform refTrans;

	private bool moving;

	private bool mouseDown;

	private Vector2 dragMouseBegin;

	private Vector2 dragPositionBegin;

	private Vector2 dragPositionWanted;

	private Vector2 dragPositionCurrent;

	private Vector2 prevMouseDelta;

	private Vector2 mouseAveVel;

	public bool pointerIn;

	public int dragThreshold = 4;

	[Range(0.01f, 1f)]
	public float damping = 0.3f;

	public float spring = 5f;
}
