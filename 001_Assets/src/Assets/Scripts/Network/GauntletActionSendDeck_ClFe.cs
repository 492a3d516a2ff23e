/*
 * Adds a drafted deck to a gauntlet action request. EMessage comes from the GauntletAction_ClFe
 * base constructor, which runs before either constructor here. Value is left at its default.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Sends the deck built from the gauntlet draft.</summary>
	[Serializable]
	public class GauntletActionSendDeck_ClFe : GauntletAction_ClFe
	{
		public CardList Cards;
		public List<GUID> PlayerModifiers;
		public string Name;
		public GUID Art;
		public DeckCardback Cardback;

		public GauntletActionSendDeck_ClFe()
		{
		}

		public GauntletActionSendDeck_ClFe(ulong token, GauntletState.EAction action, CardList cards, List<GUID> playerModifiers, string name, GUID art, DeckCardback cardback) : this()
		{
			Token = token;
			Action = action;
			Cards = cards;
			PlayerModifiers = playerModifiers;
			Name = name;
			Art = art;
			Cardback = cardback;
		}
	}
}
