using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The player's decks and the one equipped.</summary>
	[Serializable]
	public class DeckList : IDeckList
	{
		public List<Deck> Decks = new List<Deck>();
		public DBID Equipped = DBID.Invalid;

		/// <summary>The equipped deck; null when none is, or it is not in the list.</summary>
		public Deck EquippedDeck
		{
			get { return Get(Equipped); }
		}

		/// <summary>The index of the deck in Decks; -1 if it is not there.</summary>
		public int FindIndex(DBID deckId)
		{
			return Decks != null ? Decks.FindIndex(deck => deck != null && deck.Dbid == deckId) : -1;
		}

		public bool HasDeck(DBID deckId)
		{
			return FindIndex(deckId) >= 0;
		}

		public Deck Get(DBID deckId)
		{
			int index = FindIndex(deckId);
			return index >= 0 ? Decks[index] : null;
		}

		/// <summary>The deck's name; empty when the deck is not in the list.</summary>
		public string GetDeckName(DBID deckId)
		{
			Deck deck = Get(deckId);
			return deck != null ? deck.Name : string.Empty;
		}

		/// <summary>Takes the deck out of the list, and unequips it if it was equipped.</summary>
		public bool Remove(DBID deckId)
		{
			int index = FindIndex(deckId);
			if (index < 0)
			{
				return false;
			}
			Decks.RemoveAt(index);
			if (Equipped == deckId)
			{
				Equipped = DBID.Invalid;
			}
			return true;
		}
	}
}
