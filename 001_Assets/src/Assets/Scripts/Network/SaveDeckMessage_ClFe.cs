/*
 * Sends a deck to save under a token; the SaveDeck answer comes back with the same message type.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Saves a deck.</summary>
	[Serializable]
	public class SaveDeckMessage_ClFe : NetMessage
	{
		public Deck Deck;

		public SaveDeckMessage_ClFe()
		{
			EMessage = EMessage.SaveDeck;
		}

		public SaveDeckMessage_ClFe(ulong token, Deck deck) : this()
		{
			Token = token;
			Deck = deck;
		}
	}
}
