using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>The essence reward shown after a game: "+amount", shown and hidden through its LerpToggleBase; it is gone once hidden.</summary>
	public class RewardEssence : MonoBehaviour
	{
		public Text AmountText;
		public LerpToggleBase LerpToggle;
		public float ShowAnimationLength = 0.5f;
		public float HideAnimationLength = 0.5f;

		public void Initialize(int amount)
		{
			if (AmountText != null)
			{
				AmountText.text = "+" + amount;
			}
			gameObject.SetActive(true);
			if (LerpToggle != null)
			{
				LerpToggle.TransitionSec = ShowAnimationLength;
				LerpToggle.IsOn = true;
			}
		}

		public void Hide()
		{
			if (LerpToggle != null)
			{
				LerpToggle.TransitionSec = HideAnimationLength;
				LerpToggle.IsOn = false;
			}
			Destroy(gameObject, HideAnimationLength);
		}
	}
}
