// Stand-in for Unity's UnityEngine.UI controls (Selectable with its ColorBlock and AnimationTriggers, Button, Toggle, ToggleGroup, Slider, InputField, Dropdown): they keep their values and raise their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Controls keep their values and raise their events, but nothing is drawn: colors and
	/// animation triggers are only stored, unlike Unity, where a Selectable tints its target
	/// graphic or sets animator triggers as its state changes.
	/// </summary>
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color disabledColor { get; set; }
	}

	[Serializable]
	public class AnimationTriggers
	{
		public string normalTrigger = "Normal";
		public string highlightedTrigger = "Highlighted";
		public string pressedTrigger = "Pressed";
		public string disabledTrigger = "Disabled";
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;
		[SerializeField] private ColorBlock m_Colors = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
		[SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();

		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
		public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

		// Interactable unless switched off here or by a CanvasGroup above it.
		internal bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			// Every CanvasGroup up the hierarchy is checked, unlike Unity, which stops at a group
			// whose ignoreParentGroups is set.
			foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
			{
				if (!group.interactable)
				{
					return false;
				}
			}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
				{
					m_Group.toggles.Remove(this);
				}
				// A toggle that is already on joins without turning the group's others off, unlike
				// Unity, whose group setter notifies the group when an active toggle that is on
				// joins it.
				m_Group = value;
				if (m_Group != null && isActiveAndEnabled)
				{
					m_Group.Register(this);
				}
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		// A toggle of a group (which may not be all off) stays on; turning one on turns the group's others off.
		private void Set(bool value, bool notify)
		{
			if (m_IsOn == value)
			{
				return;
			}
			if (!value && m_Group != null && m_Group.isActiveAndEnabled && m_Group.toggles.Contains(this) && !m_Group.toggles.Any(t => t != this && t.m_IsOn))
			{
				return;
			}
			m_IsOn = value;
			if (value && m_Group != null && m_Group.isActiveAndEnabled)
			{
				m_Group.NotifyToggleOn(this);
			}
			if (notify)
			{
				m_OnValueChanged.Invoke(m_IsOn);
			}
		}

		protected override void OnEnable()
		{
			if (m_Group != null)
			{
				m_Group.Register(this);
			}
		}

		protected override void OnDisable()
		{
			if (m_Group != null)
			{
				m_Group.toggles.Remove(this);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[NonSerialized] internal List<Toggle> toggles = new List<Toggle>();

		internal void Register(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
			{
				toggles.Add(toggle);
			}
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in toggles.ToArray())
			{
				if (other != toggle)
				{
					other.isOn = false;
				}
			}
		}

	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		/// <summary>
		/// Changing the maximum re-clamps the value without raising onValueChanged, unlike Unity,
		/// whose maxValue setter re-sets the value with the callback.
		/// </summary>
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, false); } }
		public float value { get { return m_Value; } set { Set(value, true); } }

		private void Set(float input, bool notify)
		{
			// The lower bound is fixed at 0 and values are not rounded, unlike Unity's Slider,
			// which has minValue and wholeNumbers.
			float v = Mathf.Clamp(input, 0f, m_MaxValue);
			if (v == m_Value)
			{
				return;
			}
			m_Value = v;
			if (notify)
			{
				m_OnValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		public enum ContentType
		{
			Standard,
			Autocorrected,
			IntegerNumber,
			DecimalNumber,
			Alphanumeric,
			Name,
			EmailAddress,
			Password,
			Pin,
			Custom
		}

		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public ContentType contentType { get; set; }
		public TouchScreenKeyboardType keyboardType { get; set; }
		public Color caretColor { get; set; } = Color.white;
		public OnValidateInput onValidateInput { get; set; }
		public Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		/// <summary>
		/// Always false, since no field takes focus here, so onEndEdit is never raised, unlike
		/// Unity, where the field is focused while being edited and raises onEndEdit when editing
		/// ends.
		/// </summary>
		public bool isFocused { get { return false; } }

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set
			{
				m_CharacterLimit = Math.Max(0, value);
				Set(m_Text, true);
			}
		}

		public string text
		{
			get { return m_Text; }
			set { Set(value, true); }
		}

		private void Set(string input, bool notify)
		{
			string v = input ?? string.Empty;
			if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
			{
				v = v.Substring(0, m_CharacterLimit);
			}
			if (v == m_Text)
			{
				return;
			}
			m_Text = v;
			if (textComponent != null)
			{
				textComponent.text = contentType == ContentType.Password ? new string('*', v.Length) : v;
			}
			if (notify)
			{
				m_OnValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;
			public Sprite image;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				this.text = text;
			}

			public OptionData(string text, Sprite image)
			{
				this.text = text;
				this.image = image;
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private Text m_CaptionText;
		[SerializeField] private RectTransform m_Template;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
		public RectTransform template { get { return m_Template; } set { m_Template = value; } }
		public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
		public int value { get { return m_Value; } set { Set(value, true); } }

		public void SetValueWithoutNotify(int input)
		{
			Set(input, false);
		}

		private void Set(int input, bool notify)
		{
			int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
			if (m_Options.Count == 0 || v == m_Value)
			{
				return;
			}
			m_Value = v;
			RefreshShownValue();
			if (notify)
			{
				m_OnValueChanged.Invoke(v);
			}
		}

		private void RefreshShownValue()
		{
			if (m_CaptionText != null)
			{
				m_CaptionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : string.Empty;
			}
		}

		public void AddOptions(List<OptionData> options)
		{
			m_Options.AddRange(options);
			RefreshShownValue();
		}

		public void AddOptions(List<string> options)
		{
			AddOptions(options.Select(o => new OptionData(o)).ToList());
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		/// <summary>
		/// Both do nothing here, unlike Unity, where Show builds the option list from the template
		/// and Hide closes it.
		/// </summary>
		public void Show() { }
		public void Hide() { }
	}
}
