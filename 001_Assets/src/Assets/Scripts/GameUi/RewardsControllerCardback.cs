using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The card back reward: shows the card back part won (a background or a trim) on the reward's card.</summary>
	public class RewardsControllerCardback : MonoBehaviour
	{
		public Renderer CardbackRenderer;

		public void SetCardback(GUID cardback)
		{
			CardbackData data = WorldDatabase.Instance.GetCardbacks().Get(cardback);
			if (!XDebug.Verify(data != null, "RewardsControllerCardback: no card back {0}", cardback) || !XDebug.Verify(CardbackRenderer != null, "RewardsControllerCardback: no renderer"))
			{
				return;
			}
			DeckCardback deckCardback = data.Type == CardbackType.Trim ? new DeckCardback(GUID.Invalid, cardback) : new DeckCardback(cardback, GUID.Invalid);
			CardUtil.SetupCardbackRewardDisplay(deckCardback, CardbackRenderer);
		}
	}
}
