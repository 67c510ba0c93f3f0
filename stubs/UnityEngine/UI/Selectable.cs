// Stand-in for the Unity engine: selectable UI widgets (Button, Toggle, Slider, InputField) that hold values and raise their events; an InputField takes typed text.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;

		public Graphic targetGraphic;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && this.interactable)
			{
				this.onClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && this.interactable)
			{
				this.isOn = !this.isOn;
			}
		}

		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool on;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get
			{
				return this.on;
			}
			set
			{
				if (this.on != value)
				{
					this.on = value;
					this.onValueChanged.Invoke(value);
				}
			}
		}

		public void SetIsOnWithoutNotify(bool value)
		{
			this.on = value;
		}
	}

	public class Slider : Selectable, IPointerDownHandler
	{
		// a press on the track moves the handle there
		public void OnPointerDown(PointerEventData eventData)
		{
			RectTransform rect = (RectTransform)this.transform;
			Vector2 local;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, null, out local);
			if (this.interactable && eventData.button == PointerEventData.InputButton.Left)
			{
				// The press always maps left to right across the slider's own rect; Unity measures
				// against the handle's container rect and honours the slider's direction.
				this.normalizedValue = (local.x - rect.rect.xMin) / rect.rect.width;
			}
		}

		public class SliderEvent : UnityEvent<float>
		{
		}

		private float current;

		public float minValue;

		public float maxValue = 1f;

		public bool wholeNumbers;

		public SliderEvent onValueChanged = new SliderEvent();

		public float value
		{
			get
			{
				return this.current;
			}
			set
			{
				float v = Mathf.Clamp(value, this.minValue, this.maxValue);
				if (this.wholeNumbers)
				{
					v = Mathf.Round(v);
				}
				if (v != this.current)
				{
					this.current = v;
					this.onValueChanged.Invoke(v);
				}
			}
		}

		public float normalizedValue
		{
			get { return Mathf.InverseLerp(this.minValue, this.maxValue, this.value); }
			set { this.value = Mathf.Lerp(this.minValue, this.maxValue, value); }
		}
	}

	// a click focuses it (as the event system's selection) with its text selected, so that the first key replaces it; then the typed text goes in,
	// backspace takes a character off, Return (typed or pressed) ends the edit; its text component shows the text
	public class InputField : Selectable, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData eventData)
		{
			if (this.interactable && EventSystem.current != null)
			{
				this.isFocused = true;
				this.selectedAll = true;
				EventSystem.current.SetSelectedGameObject(this.gameObject);
			}
		}

		private void Update()
		{
			if (!this.isFocused)
			{
				return;
			}
			foreach (char c in Input.inputString + (Input.GetKeyDown(KeyCode.Return) ? "\n" : ""))
			{
				if (this.selectedAll && c != '\n' && c != '\r')
				{
					this.selectedAll = false;
					this.text = (c == '\b') ? "" : c.ToString();
				}
				else if (c == '\b')
				{
					this.text = this.current.Length > 0 ? this.current.Substring(0, this.current.Length - 1) : "";
				}
				else if (c == '\n' || c == '\r')
				{
					// The edit ends only on Return here; Unity also ends it and raises onEndEdit
					// when the field loses focus any other way.
					this.isFocused = false;
					EventSystem.current.SetSelectedGameObject(null);
					this.onEndEdit.Invoke(this.current);
					return;
				}
				else
				{
					// Typed characters always go on the end, since this stub keeps no caret; Unity
					// inserts them at the caret position.
					this.text = this.current + c;
				}
			}
		}

		public class OnChangeEvent : UnityEvent<string>
		{
		}

		public class SubmitEvent : UnityEvent<string>
		{
		}

		private string current = "";

		private bool selectedAll;

		public Text textComponent;

		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public SubmitEvent onEndEdit = new SubmitEvent();

		public int characterLimit;

		public bool isFocused;

		public OnChangeEvent onValueChange { get { return this.onValueChanged; } }

		public string text
		{
			get
			{
				return this.current;
			}
			set
			{
				string v = value ?? "";
				if (this.characterLimit > 0 && v.Length > this.characterLimit)
				{
					v = v.Substring(0, this.characterLimit);
				}
				if (this.textComponent != null)
				{
					this.textComponent.text = v;
				}
				if (v != this.current)
				{
					this.current = v;
					this.onValueChanged.Invoke(v);
				}
			}
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

		public ScaleMode uiScaleMode;

		public ScreenMatchMode screenMatchMode;

		public Vector2 referenceResolution = new Vector2(800f, 600f);

		public float matchWidthOrHeight;

		public float scaleFactor = 1f;

		public float referencePixelsPerUnit = 100f;
	}
}
