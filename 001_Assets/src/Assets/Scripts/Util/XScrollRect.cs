using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	/// <summary>A ScrollRect that also tells its owner when a drag begins and ends.</summary>
	public class XScrollRect : ScrollRect
	{
		public Action<PointerEventData> OnBeginDragHandler;
		public Action<PointerEventData> OnEndDragHandler;

		public override void OnBeginDrag(PointerEventData eventData)
		{
			base.OnBeginDrag(eventData);
			if (OnBeginDragHandler != null)
				OnBeginDragHandler(eventData);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);
			if (OnEndDragHandler != null)
				OnEndDragHandler(eventData);
		}
	}
}
