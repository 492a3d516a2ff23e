using System;

namespace BrisaTec.Ccg
{
	/// <summary>The deck saved (a new deck gets its id).</summary>
	[Serializable]
	public class SaveDeckMessage_FeCl : NetMessage
	{
		public DBID DeckId;

		public SaveDeckMessage_FeCl()
		{
			EMessage = EMessage.SaveDeck;
		}
	}
}
