// Stand-in for the Unity engine: the UI event system, its event data and pointer handler interfaces.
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
			return false;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			this.currentSelectedGameObject = selected;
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
}
