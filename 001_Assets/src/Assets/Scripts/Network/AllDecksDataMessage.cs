/*
 * Carries a deck list; the constructor marks it with the GetAllDecks kind.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>All of the player's decks.</summary>
	[Serializable]
	public class AllDecksDataMessage : NetMessage
	{
		/// <summary>
		/// Null until set, since the constructor makes no list.
		/// </summary>
		public List<Deck> Decks;

		public AllDecksDataMessage()
		{
			EMessage = EMessage.GetAllDecks;
		}
	}
}
