using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Allows components on this object to change based when something is dropped on it.
/// </summary>
public class DropTarget : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Called when something is dropped on this object.
	/// </summary>
	[Serializable]
	public class PointerEvent : UnityEvent<PointerEventData>
	{ }

	//-------------------------------------------------------------------------
	// Interface to connect to drop event.
	//-------------------------------------------------------------------------
	/// <summary>
	/// Event that fires when something is dropped on this object.
	/// </summary>
	public PointerEvent OnDropEvent;
	/// <summary>
	/// Event that fires when something is dropped onto this object.
	/// </summary>
	/// <param name="eventData"></param>
	public void OnDrop(PointerEventData eventData)
	{
		if (OnDropEvent != null)
		{
			OnDropEvent.Invoke(eventData);
		}
	}

	//-------------------------------------------------------------------------
	// Interface to connect to pointer enter event.
	//-------------------------------------------------------------------------
	/// <summary>
	/// Event that fires when the pointer enters this object.
	/// </summary>
	public PointerEvent OnPointerEnterEvent;
	/// <summary>
	/// Event that fires when the pointer enters this object.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (OnPointerEnterEvent != null)
		{
			OnPointerEnterEvent.Invoke(eventData);
		}
	}

	//-------------------------------------------------------------------------
	// Interface to connect to pointer exit event.
	//-------------------------------------------------------------------------
	/// <summary>
	/// Event that fires when the pointer exits this object.
	/// </summary>
	public PointerEvent OnPointerExitEvent;
	/// <summary>
	/// Event that fires when the pointer exits this object.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		if (OnPointerExitEvent != null)
		{
			OnPointerExitEvent.Invoke(eventData);
		}
	}
}
