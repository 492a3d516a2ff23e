using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Shows a tooltip while the pointer is over the object: the localized MouseOverString, or what PopulateValues puts
	/// in the tooltip when it is set.
	/// </summary>
	public class MouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public string MouseOverString;
		public Vector3 Bias;
		public Action<UITooltip> PopulateValues;

		public void OnPointerEnter(PointerEventData eventData)
		{
			TooltipManager<UITooltip>.ShowTooltip(gameObject, Bias, tooltip =>
			{
				if (PopulateValues != null)
				{
					PopulateValues(tooltip);
				}
				else if (!string.IsNullOrEmpty(MouseOverString))
				{
					tooltip.SetValues(Localization.Get(MouseOverString), TextAnchor.MiddleCenter);
				}
				return true;
			});
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			TooltipManager<UITooltip>.HideTooltip(gameObject);
		}
	}
}
