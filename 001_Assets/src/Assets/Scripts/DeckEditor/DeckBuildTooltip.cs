using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>The tooltip of the deck's card count: the minimum deck size, the essence value of the deck and the
	/// essence still needed to craft its phantom cards.</summary>
	public class DeckBuildTooltip : UITooltip
	{
		/// <summary>
		/// Public fields so Unity serializes them and they can be assigned in the inspector.
		/// </summary>
		public Text DeckMinimumText;
		public Text EssenceValueText;
		public Text EssenceNeededText;
	}
}
