/*
 * Names by DeckId the deck whose record is cleared.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Clears the win/loss record of a deck.</summary>
	[Serializable]
	public class ClearDeckRecordMessage : NetMessage
	{
		public DBID DeckId;

		public ClearDeckRecordMessage()
		{
			EMessage = EMessage.ClearDeckRecord;
		}

		/// <summary>
		/// As in ChangePlayerNameMessage, the id parameter becomes Token.
		/// </summary>
		public ClearDeckRecordMessage(ulong id, DBID deckId) : this()
		{
			Token = id;
			DeckId = deckId;
		}
	}
}
