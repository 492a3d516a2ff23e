using BrisaTec;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Similar to built-in toggle, but for Images.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class SpriteToggle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	/// <summary>
	/// The image to toggle.
	/// </summary>
	public Image TargetGraphic;

	/// <summary>
	/// The sprite to display when toggled on.
	/// </summary>
	[Tooltip("The sprite to display when toggled on.")]
	public Sprite SpriteOn;

	/// <summary>
	/// The sprite to display when toggled off.
	/// </summary>
	[Tooltip("The sprite to display when toggled off.")]
	public Sprite SpriteOff;

	/// <summary>
	/// The highlight to display when moused over when on.
	/// </summary>
	[Tooltip("The highlight to display when moused over when on.")]
	public Sprite HighlightOn;

	/// <summary>
	/// The highlight to display when moused over when off.
	/// </summary>
	[Tooltip("The highlight to display when moused over when off.")]
	public Sprite HighlightOff;

	/// <summary>
	/// The highlight to display when toggled on and pressed.
	/// </summary>
	[Tooltip("The highlight to display when toggled on and pressed.")]
	public Sprite PressOn;

	/// <summary>
	/// The highlight to display when toggled off and pressed.
	/// </summary>
	[Tooltip("The highlight to display when toggled off and pressed.")]
	public Sprite PressOff;

	/// <summary>
	/// Whether or not the toggle is on.
	/// </summary>
	public bool IsOn
	{
		get { return isOn; }
		set {
				if (isOn != value) 
				{
					isOn = value;
					UpdateSprite();
					RaiseOnToggledEvent();
				}
			}
	}
	[SerializeField]
	private bool isOn = false;

	/// <summary>
	/// Called when the switch is toggled.
	/// </summary>
	[Serializable]
	public class SpriteToggleEvent : UnityEvent<bool>
	{ }

	/// <summary>
	/// Raised when toggled.
	/// </summary>
	[Tooltip("Raised when toggled.")]
	public SpriteToggleEvent OnToggled;

	// Internal data.
	private bool pointerInside = false;
	private bool pointerDown = false;

	// Toggle the current condition.
	public void Toggle()
	{
		IsOn = !isOn;
	}

	// Initialize the sprite.
	private void Start()
	{
		UpdateSprite();
	}

	// Update the sprite based on the current button states.
	private void UpdateSprite()
	{
		if (pointerDown)
		{
			UpdateSpritePointerDown();
		}
		else
		{
			UpdateSpritePointerUp();
		}
	}

	// Show the sprite based on whether or not the pointer is inside the object.
	private void UpdateSpritePointerInside()
	{
		if (isOn)
		{
			TargetGraphic.sprite = HighlightOn ?? SpriteOn;
		}
		else
		{
			TargetGraphic.sprite = HighlightOff ?? SpriteOff;
		}
	}

	private void UpdateSpritePointerOutside()
	{
		if (isOn)
		{
			TargetGraphic.sprite = SpriteOn;
		}
		else
		{
			TargetGraphic.sprite = SpriteOff;
		}
	}

	private void UpdateSpritePointerDown()
	{
		// Press state takes priority
		if (isOn)
		{
			if (PressOn != null)
			{
				TargetGraphic.sprite = PressOn;
			}
			else if (pointerInside)
			{
				TargetGraphic.sprite = HighlightOn ?? SpriteOn;
			}
			else
			{
				TargetGraphic.sprite = SpriteOn;
			}
		}
		else
		{
			if (PressOff != null)
			{
				TargetGraphic.sprite = PressOff;
			}
			else if (pointerInside)
			{
				TargetGraphic.sprite = HighlightOff ?? SpriteOff;
			}
			else
			{
				TargetGraphic.sprite = SpriteOff;
			}
		}
	}

	private void UpdateSpritePointerUp()
	{
		if (pointerInside)
		{
			UpdateSpritePointerInside();
		}
		else
		{
			UpdateSpritePointerOutside();
		}
	}

	// Called when the pointer enters the object.
	public void OnPointerEnter(PointerEventData eventData)
	{
		pointerInside = true;
		UpdateSpritePointerInside();
	}

	// Called when the pointer exits the object.
	public void OnPointerExit(PointerEventData eventData)
	{
		pointerInside = false;
		UpdateSpritePointerOutside();
	}

	// Called when the pointer button is pressed.
	public void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			pointerDown = true;
			UpdateSpritePointerDown();
		}
	}

	// Called when the pointer button is released.
	public void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			pointerDown = false;
			UpdateSpritePointerUp();
		}
	}

	// Called when the object is clicked.
	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			Toggle();
			UpdateSprite();
		}
	}

	private void RaiseOnToggledEvent()
	{
		if (OnToggled != null)
		{
			OnToggled.Invoke(isOn);
		}
	}
}
