/*
 * Names the equipped deck by its id; the id parameter of the second constructor becomes the
 * request token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The deck the player has equipped.</summary>
	[Serializable]
	public class SetEquippedDeckMessage : NetMessage
	{
		public DBID DeckId;

		public SetEquippedDeckMessage()
		{
			EMessage = EMessage.SetEquippedDeck;
		}

		public SetEquippedDeckMessage(ulong id, DBID deckId) : this()
		{
			Token = id;
			DeckId = deckId;
		}
	}
}
