// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster and ContentSizeFitter: hit tests and fitting on the stand-in's rectangles.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
		// The active raycast-target graphics of this canvas whose rectangles hold the event's position, front (last drawn) first.
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var canvas = GetComponent<Canvas>();
			Camera eventCamera = canvas == null ? null : canvas.worldCamera;
			Graphic[] graphics = GetComponentsInChildren<Graphic>();
			for (int i = graphics.Length - 1; i >= 0; i--)
			{
				Graphic graphic = graphics[i];
				if (graphic.raycastTarget && graphic.isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, eventCamera))
				{
					resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject });
				}
			}
		}
	}

	public class ContentSizeFitter : UIBehaviour
	{
		// Fits the width to the preferred width of the text on this object.
		public void SetLayoutHorizontal()
		{
			var text = GetComponent<Text>();
			var rect = GetComponent<RectTransform>();
			if (text != null && rect != null)
			{
				// This always fits; Unity's ContentSizeFitter fits only when horizontalFit is not
				// Unconstrained.
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, text.preferredWidth);
			}
		}
	}
}
