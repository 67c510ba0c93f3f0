// Stand-in for the Unity engine: a scroll view whose content the mouse wheel over it moves up and down, held within its viewport, and the
// mask that clips its children to its rect, for the pointer as for what shows.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IScrollHandler
	{
		public RectTransform content;

		public RectTransform viewport;

		public float scrollSensitivity = 1f;

		// the wheel turned down (negative) brings the content's lower part into view; its top stays between the viewport's top and where
		// its foot meets the viewport's foot
		public void OnScroll(PointerEventData data)
		{
			RectTransform view = this.viewport ?? (RectTransform)this.transform;
			float top = this.content.localPosition.y + this.content.rect.yMax;
			float range = Mathf.Max(0f, this.content.rect.height - view.rect.height);
			float moved = Mathf.Clamp(top - data.scrollDelta.y * this.scrollSensitivity, view.rect.yMax, view.rect.yMax + range) - top;
			this.content.anchoredPosition += new Vector2(0f, moved);
		}
	}

	public class Mask : UIBehaviour
	{
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			return !this.isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint((RectTransform)this.transform, sp, eventCamera);
		}
	}
}
