namespace BrisaTec.Ccg
{
	/// <summary>What the client knows of each card set: its display name (localized) and whether it is in the current rotation.</summary>
	public static class CardSetData
	{
		/// <summary>The sets that constructed decks may use; the others are only for modes that allow every card.</summary>
		private static readonly CardSet[] currentRotation = { CardSet.Core, CardSet.CorePurple };

		/// <summary>The localized name of the set (string key "CardSet_" and the set's name).</summary>
		public static string GetSetString(CardSet set)
		{
			return Localization.Get("CardSet_" + set);
		}

		public static bool IsInCurrentRotation(GameSettings gameSettings, CardData card)
		{
			return card != null && System.Array.IndexOf(currentRotation, card.set) >= 0;
		}
	}
}
