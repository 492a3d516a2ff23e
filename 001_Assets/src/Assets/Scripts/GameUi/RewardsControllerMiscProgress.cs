using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>A progress reward (experience); it is gone HideDelay seconds after Hide.</summary>
	public class RewardsControllerMiscProgress : MonoBehaviour
	{
		public LerpToggleBase LerpToggle;
		public float HideDelay = 0.5f;

		public void Hide()
		{
			if (LerpToggle != null)
			{
				LerpToggle.IsOn = false;
			}
			Destroy(gameObject, HideDelay);
		}
	}
}
