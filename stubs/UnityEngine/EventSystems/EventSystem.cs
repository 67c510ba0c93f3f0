// Stand-in for the Unity engine: the UI event system, its event data and pointer handler interfaces; the event system sends the pointer events to the
// topmost active UI graphic or handler under the mouse and to its parents, as Unity's UI raycaster finds them, and tells whether the pointer is over one.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return this.enabled && this.gameObject != null;
		}
	}

	public class EventSystem : UIBehaviour
	{
		private static EventSystem currentSystem;

		/// <summary>
		/// The first EventSystem constructed becomes current and stays so until current is set; in
		/// Unity, current is the first enabled event system and follows them as they are enabled
		/// and disabled.
		/// </summary>
		public EventSystem()
		{
			if (currentSystem == null)
			{
				currentSystem = this;
			}
		}

		public static EventSystem current { get { return currentSystem; } set { currentSystem = value; } }

		public GameObject currentSelectedGameObject { get; private set; }

		public bool IsPointerOverGameObject()
		{
			return this.over != null && this.over.activeInHierarchy;
		}

		/// <summary>
		/// The pointer id is ignored here; Unity checks the pointer with that id.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId)
		{
			return this.IsPointerOverGameObject();
		}

		private GameObject over; // the UI object under the mouse when the pointer was last seen

		/// <summary>
		/// Only the property is set here; Unity also sends deselect and select events to the old
		/// and new objects.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			this.currentSelectedGameObject = selected;
		}

		private List<GameObject> entered = new List<GameObject>();

		private List<GameObject>[] pressed = new List<GameObject>[3];

		private void Update()
		{
			GameObject hit = null;
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.transformValue.parentT == null && go.transformValue is RectTransform)
				{
					hit = EventSystem.Hit(go.transformValue, Input.mousePosition) ?? hit;
				}
			}
			List<GameObject> chain = new List<GameObject>();
			for (Transform t = (hit == null) ? null : hit.transform; t != null; t = t.parent)
			{
				chain.Add(t.gameObject);
			}
			PointerEventData data = new PointerEventData(this);
			data.position = Input.mousePosition;
			data.pointerEnter = hit;
			this.over = hit;
			foreach (GameObject go in this.entered)
			{
				if (!chain.Contains(go))
				{
					EventSystem.Send<IPointerExitHandler>(go, h => h.OnPointerExit(data));
				}
			}
			foreach (GameObject go in chain)
			{
				if (!this.entered.Contains(go))
				{
					EventSystem.Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
				}
			}
			this.entered = chain;
			for (int b = 0; b < 3; b++)
			{
				data.button = (PointerEventData.InputButton)b;
				if (Input.GetMouseButtonDown(b))
				{
					this.pressed[b] = chain;
					chain.Find(go => EventSystem.Send<IPointerDownHandler>(go, h => h.OnPointerDown(data)));
				}
				if (Input.GetMouseButtonUp(b) && this.pressed[b] != null)
				{
					this.pressed[b].Find(go => EventSystem.Send<IPointerUpHandler>(go, h => h.OnPointerUp(data)));
					GameObject click = chain.Find(go => go != null && go.GetComponent<IPointerClickHandler>() != null);
					if (click != null && this.pressed[b].Contains(click))
					{
						EventSystem.Send<IPointerClickHandler>(click, h => h.OnPointerClick(data));
					}
					this.pressed[b] = null;
				}
			}
			data.scrollDelta = Input.mouseScrollDelta;
			if (data.scrollDelta.y != 0f)
			{
				chain.Find(go => EventSystem.Send<IScrollHandler>(go, h => h.OnScroll(data)));
			}
		}

		private static GameObject Hit(Transform t, Vector2 point)
		{
			CanvasGroup group = t.GetComponent<CanvasGroup>();
			UI.Mask mask = t.GetComponent<UI.Mask>(); // clips the pointer to its rect, for its children too
			if (!t.gameObject.activeSelf || (group != null && !group.blocksRaycasts) || (mask != null && !mask.IsRaycastLocationValid(point, null)))
			{
				return null;
			}
			GameObject found = null;
			UI.Graphic graphic = t.GetComponent<UI.Graphic>();
			if (((graphic != null && graphic.enabled && graphic.raycastTarget) || t.GetComponent<IEventSystemHandler>() != null) && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, point, null))
			{
				found = t.gameObject;
			}
			foreach (Transform child in t.children.ToArray())
			{
				if (child is RectTransform)
				{
					found = EventSystem.Hit(child, point) ?? found;
				}
			}
			return found;
		}

		private static bool Send<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler
		{
			bool sent = false;
			if (go != null)
			{
				foreach (T handler in go.GetComponents<T>())
				{
					if (!(handler is Behaviour) || ((Behaviour)(object)handler).isActiveAndEnabled)
					{
						send(handler);
						sent = true;
					}
				}
			}
			return sent;
		}
	}

	public class BaseEventData
	{
		private bool usedFlag;

		public BaseEventData(EventSystem eventSystem)
		{
		}

		public bool used { get { return this.usedFlag; } }

		public void Use()
		{
			this.usedFlag = true;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button;

		public Vector2 position;

		/// <summary>
		/// Update sets button, position, pointerEnter and scrollDelta only; delta, clickCount and
		/// pointerPress keep their defaults, while Unity's input module fills them in.
		/// </summary>
		public Vector2 delta;

		public Vector2 scrollDelta;

		public int clickCount;

		public GameObject pointerEnter;

		public GameObject pointerPress;
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}
}
