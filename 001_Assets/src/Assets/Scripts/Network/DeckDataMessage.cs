using System;

namespace BrisaTec.Ccg
{
	/// <summary>One of the player's decks.</summary>
	[Serializable]
	public class DeckDataMessage : NetMessage
	{
		public Deck Deck;

		public DeckDataMessage()
		{
			EMessage = EMessage.GetDeck;
		}
	}
}
