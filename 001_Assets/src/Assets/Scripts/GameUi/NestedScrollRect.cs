/*
 * Sends a drag that starts across this scroll view's own direction to the nearest ScrollRect above
 * it. The choice is made once in OnBeginDrag and kept in routeToParent, so OnDrag and OnEndDrag of
 * the same drag go to the same view.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A ScrollRect inside another: a drag that goes across its own direction moves the ScrollRect around it instead.
	/// ScrollHandler hears each change of its scroll position.
	/// </summary>
	public class NestedScrollRect : ScrollRect
	{
		public Action<Vector2> ScrollHandler;

		private ScrollRect parentScrollRect;
		private bool routeToParent;

		protected override void Awake()
		{
			base.Awake();
			onValueChanged.AddListener(position =>
			{
				if (ScrollHandler != null)
				{
					ScrollHandler(position);
				}
			});
			if (transform.parent != null)
			{
				// Searching from the parent keeps this ScrollRect from finding itself.
				parentScrollRect = transform.parent.GetComponentInParent<ScrollRect>();
			}
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			Vector2 delta = eventData.delta;
			// A view scrolling only vertically, given a first delta of (5, 2): |5| > |2|, so the
			// drag goes to the parent. A view scrolling both ways never routes.
			bool across = (!horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) || (!vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x));
			routeToParent = across && parentScrollRect != null;
			if (routeToParent)
			{
				parentScrollRect.OnBeginDrag(eventData);
			}
			else
			{
				base.OnBeginDrag(eventData);
			}
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (routeToParent)
			{
				parentScrollRect.OnDrag(eventData);
			}
			else
			{
				base.OnDrag(eventData);
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (routeToParent)
			{
				parentScrollRect.OnEndDrag(eventData);
			}
			else
			{
				base.OnEndDrag(eventData);
			}
			routeToParent = false;
		}
	}
}
