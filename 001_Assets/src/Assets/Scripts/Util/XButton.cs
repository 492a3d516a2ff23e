using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	/// <summary>
	/// The game's button: a Button that knows its pointer state (CurrentSelectionState), carries a tooltip key, can be
	/// clicked from code (Click) and takes one click, pointer-enter, pointer-exit and select action each.
	/// </summary>
	public class XButton : Button
	{
		public enum EState
		{
			Normal,
			Highlighted,
			Pressed,
			Disabled,
		}

		[Serializable]
		public class SelectEvent : UnityEvent<BaseEventData>
		{
		}

		/// <summary>The events of the button besides its click.</summary>
		[Serializable]
		public class ButtonEvents
		{
			public SelectEvent onSelect = new SelectEvent();
		}

		/// <summary>Localization key of the tooltip shown over the button.</summary>
		public string Tooltip;
		public bool IsTooltipShownWhenNotInteractable;
		public ButtonEvents Events = new ButtonEvents();

		private bool pointerInside;
		private bool pointerDown;
		private Action<PointerEventData> pointerEnterAction;
		private Action<PointerEventData> pointerExitAction;
		private Action<BaseEventData> selectAction;

		public bool Interactable
		{
			get { return interactable; }
			set { interactable = value; }
		}

		public EState CurrentSelectionState
		{
			get
			{
				// Disabled wins over Pressed, and Pressed wins over Highlighted. A parent
				// CanvasGroup that is not interactable also gives Disabled.
				if (!isInteractable())
				{
					return EState.Disabled;
				}
				if (pointerDown)
				{
					return EState.Pressed;
				}
				return pointerInside ? EState.Highlighted : EState.Normal;
			}
		}

		// Interactable unless switched off here or by a CanvasGroup above it.
		private bool isInteractable()
		{
			if (!interactable)
			{
				return false;
			}
			// The search includes this object's own CanvasGroup. Any one group switched off is
			// enough.
			foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
			{
				if (!group.interactable)
				{
					return false;
				}
			}
			return true;
		}

		public Animator animator
		{
			// Looked up on each read; null when there is no Animator.
			get { return GetComponent<Animator>(); }
		}

		/// <summary>Clicks the button from code: its click event is raised if it is active and interactable.</summary>
		public void Click()
		{
			if (IsActive() && isInteractable())
			{
				onClick.Invoke();
			}
		}

		/// <summary>Makes the action the button's only click listener (none if null).</summary>
		public void SetClickAction(UnityAction action)
		{
			// Only listeners added from code are removed. Ones set in the Inspector stay and still
			// run.
			onClick.RemoveAllListeners();
			if (action != null)
			{
				onClick.AddListener(action);
			}
		}

		public void SetPointerEnterAction(Action<PointerEventData> action)
		{
			pointerEnterAction = action;
		}

		public void SetPointerExitAction(Action<PointerEventData> action)
		{
			pointerExitAction = action;
		}

		public void SetSelectAction(Action<BaseEventData> action)
		{
			selectAction = action;
		}

		/// <summary>Sets the text of the button's label.</summary>
		public void SetText(string text)
		{
			Text label = GetComponentInChildren<Text>(true);
			if (XDebug.Verify(label != null, "XButton.SetText: {0} has no label", name))
			{
				label.text = text;
			}
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			// Null event data counts as a left click, and right and middle clicks do nothing. The
			// click goes through Click, so the active and interactable check applies.
			if (eventData == null || eventData.button == PointerEventData.InputButton.Left)
			{
				Click();
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			pointerInside = true;
			if (pointerEnterAction != null)
			{
				pointerEnterAction(eventData);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			pointerInside = false;
			// Leaving the button also ends a press, so releasing outside never leaves it Pressed.
			pointerDown = false;
			if (pointerExitAction != null)
			{
				pointerExitAction(eventData);
			}
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			pointerDown = true;
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			pointerDown = false;
		}

		public override void Select()
		{
			base.Select();
			var eventData = new BaseEventData(EventSystem.current);
			if (selectAction != null)
			{
				selectAction(eventData);
			}
			// The code action runs before the Inspector's onSelect listeners.
			Events.onSelect.Invoke(eventData);
		}

		/// <summary>
		/// Returns false, after XDebug.Verify reports, when the button is null.
		/// </summary>
		public static bool VerifySetClickAction(XButton button, UnityAction action)
		{
			if (!XDebug.Verify(button != null, "XButton.VerifySetClickAction: no button"))
			{
				return false;
			}
			button.SetClickAction(action);
			return true;
		}

		public static bool VerifySetButtonInteractable(XButton button, bool value)
		{
			if (!XDebug.Verify(button != null, "XButton.VerifySetButtonInteractable: no button"))
			{
				return false;
			}
			button.Interactable = value;
			return true;
		}
	}
}
