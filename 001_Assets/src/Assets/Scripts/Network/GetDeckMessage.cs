/*
 * Requests one deck by DeckId under EMessage.GetDeck.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for one of the player's decks.</summary>
	[Serializable]
	public class GetDeckMessage : NetMessage
	{
		public DBID DeckId;

		public GetDeckMessage()
		{
			EMessage = EMessage.GetDeck;
		}

		/// <summary>
		/// Leaves Token at 0, unlike the overload below that takes one.
		/// </summary>
		public GetDeckMessage(DBID deckId) : this()
		{
			DeckId = deckId;
		}

		public GetDeckMessage(ulong token, DBID deckId) : this()
		{
			Token = token;
			DeckId = deckId;
		}
	}
}
