using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>A LerpToggleBase that fades its CanvasGroup: alpha follows the transition; it takes input only when on.</summary>
	public class LerpToggleCanvasGroup : LerpToggleBase
	{
		public CanvasGroup CanvasGroup;

		protected override void Apply(float proportion)
		{
			if (CanvasGroup == null)
			{
				CanvasGroup = GetComponent<CanvasGroup>();
				if (CanvasGroup == null)
				{
					CanvasGroup = gameObject.AddComponent<CanvasGroup>();
				}
			}
			CanvasGroup.alpha = proportion;
			CanvasGroup.interactable = IsOn;
			CanvasGroup.blocksRaycasts = IsOn;
		}
	}
}
