/*
 * Runs its own pointer enter, exit and click callbacks, but passes drag and scroll events to the
 * nearest ScrollRect above its parent. Dragging or scrolling on the text then still moves the list
 * it sits in.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A text inside a scroll list that answers the pointer itself (enter, exit, click handlers) and hands drags and
	/// scrolling on to the list around it, which would otherwise not get them.
	/// </summary>
	public class NestedScrollText : Text, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		public Action<PointerEventData> onPointerEnter;
		public Action<PointerEventData> onPointerExit;
		public Action<PointerEventData> onPointerClick;

		/// <summary>
		/// Looked up again on each event, so it follows the text if it is moved under another list.
		/// It is null when there is no parent or no ScrollRect above, and the event is then
		/// dropped.
		/// </summary>
		private ScrollRect scrollRect
		{
			get { return transform.parent != null ? transform.parent.GetComponentInParent<ScrollRect>() : null; }
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (onPointerEnter != null)
			{
				onPointerEnter(eventData);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (onPointerExit != null)
			{
				onPointerExit(eventData);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (onPointerClick != null)
			{
				onPointerClick(eventData);
			}
		}

		/// <summary>
		/// Forwarded too, so the ScrollRect gets the same sequence of drag calls it would get if it
		/// were dragged itself.
		/// </summary>
		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			ScrollRect scroll = scrollRect;
			if (scroll != null)
			{
				scroll.OnInitializePotentialDrag(eventData);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			ScrollRect scroll = scrollRect;
			if (scroll != null)
			{
				scroll.OnBeginDrag(eventData);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			ScrollRect scroll = scrollRect;
			if (scroll != null)
			{
				scroll.OnDrag(eventData);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			ScrollRect scroll = scrollRect;
			if (scroll != null)
			{
				scroll.OnEndDrag(eventData);
			}
		}

		public void OnScroll(PointerEventData eventData)
		{
			ScrollRect scroll = scrollRect;
			if (scroll != null)
			{
				scroll.OnScroll(eventData);
			}
		}
	}
}
