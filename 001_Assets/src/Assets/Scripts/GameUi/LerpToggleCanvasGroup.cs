using UnityEngine;

namespace BrisaTec
{
	/// <summary>A LerpToggleBase that fades its CanvasGroup: alpha follows the transition; it takes input only when on.</summary>
	public class LerpToggleCanvasGroup : LerpToggleBase
	{
		public CanvasGroup CanvasGroup;

		protected override void UpdateAffected()
		{
			if (CanvasGroup == null)
			{
				CanvasGroup = GetComponent<CanvasGroup>();
				if (CanvasGroup == null)
				{
					CanvasGroup = gameObject.AddComponent<CanvasGroup>();
				}
			}
			CanvasGroup.alpha = conversionProportion;
			CanvasGroup.interactable = IsOn;
			CanvasGroup.blocksRaycasts = IsOn;
		}
	}
}
