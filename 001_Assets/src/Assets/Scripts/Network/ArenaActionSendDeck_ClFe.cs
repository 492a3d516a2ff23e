/*
 * Carries the deck built in an arena draft; the base ArenaAction_ClFe constructor sets EMessage to
 * ArenaAction, so this travels as that message.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Sends the deck built from the arena draft.</summary>
	[Serializable]
	public class ArenaActionSendDeck_ClFe : ArenaAction_ClFe
	{
		public CardList Cards;
		public List<GUID> PlayerModifiers;
		public string Name;
		public GUID Art;
		public DeckCardback Cardback;

		public ArenaActionSendDeck_ClFe()
		{
		}

		/// <summary>
		/// Fills every field except the inherited Value, which stays 0.
		/// </summary>
		public ArenaActionSendDeck_ClFe(ulong token, ArenaState.EAction action, CardList cards, List<GUID> playerModifiers, string name, GUID art, DeckCardback cardback) : this()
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
