/*
 * Names by DeckId the deck to delete; its constructor sets no Token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Deletes one of the player's decks.</summary>
	[Serializable]
	public class DeleteDeckMessage : NetMessage
	{
		public DBID DeckId;

		public DeleteDeckMessage()
		{
			EMessage = EMessage.DeleteDeck;
		}

		public DeleteDeckMessage(DBID deckId) : this()
		{
			DeckId = deckId;
		}
	}
}
