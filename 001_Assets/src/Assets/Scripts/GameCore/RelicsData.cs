using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The relics that a deck has equipped by default (the RelicsData part that decks call).</summary>
	public partial class RelicsData
	{
		/// <summary>A deck with no path or no power equips the card set's default one.</summary>
		public static void CheckDefaultEquippedPlayerModifiers(ref List<GUID> playerModifiers)
		{
			if (playerModifiers == null)
			{
				playerModifiers = new List<GUID>();
			}
			RelicsData relics = CardDatabase.Instance.Relics;
			equipDefault(playerModifiers, CardType.Path, relics.DefaultPath);
			equipDefault(playerModifiers, CardType.Power, relics.DefaultPower);
		}

		private static void equipDefault(List<GUID> playerModifiers, CardType cardType, CardData defaultRelic)
		{
			if (defaultRelic != null && Deck.FindFirstPlayerModifierOfType(playerModifiers, cardType) == GUID.Invalid)
			{
				playerModifiers.Add(defaultRelic.guid);
			}
		}
	}
}
