using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>The rank-up reward: the rank the player had and the one reached; it is gone HideDelay seconds after Hide.</summary>
	public class RewardsControllerRankLevel : MonoBehaviour
	{
		public Text OldRankText;
		public Text RankText;
		public LerpToggleBase LerpToggle;
		public float HideDelay = 0.5f;

		public void Show(int oldRank, int rank)
		{
			if (OldRankText != null)
			{
				OldRankText.text = oldRank.ToString();
			}
			if (RankText != null)
			{
				RankText.text = rank.ToString();
			}
			gameObject.SetActive(true);
			if (LerpToggle != null)
			{
				LerpToggle.IsOn = true;
			}
		}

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
