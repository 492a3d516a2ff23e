using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One seat of a game as set up before it starts: who plays it (account, controlling account, AI or mob), how it looks
	/// (name, portrait, level), its deck and its starting values (hand size, health, initiative, turn time).
	/// </summary>
	[Serializable]
	public class PlayerSetup
	{
		public DBID id;
		/// <summary>The account that gives this seat its actions (an AI seat is controlled by the human it plays against).</summary>
		public DBID controller;
		[OmitIfDefault]
		public PlayerSetupFlags flags;
		public string name = "";
		[OmitIfDefault]
		public GUID portrait;
		[OmitIfDefault]
		public int Level;
		[OmitIfDefault]
		public int RP;
		[OmitIfDefault]
		public MatchType MatchType;
		[OmitIfDefault]
		public GUID mobGuid;
		/// <summary>The seat's matchmaking rating (ranked play).</summary>
		[OmitIfDefault]
		public int MMR;
		/// <summary>The group that matched the seats of a challenge (all seats share it), or DBID.Invalid.</summary>
		[OmitIfDefault]
		public DBID MatchGroupId;
		/// <summary>The card back the seat's library shows.</summary>
		[OmitIfDefault]
		public DeckCardback cardback;
		/// <summary>How the seat's burnt cards look.</summary>
		[OmitIfDefault]
		public CardBurnStyle CardBurnStyle;
		[OmitIfDefault]
		public bool isAi;
		public AIData AIData;
		public CardList deck;
		[OmitIfDefault]
		public DBID deckId;
		/// <summary>The cards that the library deals first, in this order (a story mission's scripted draws); the rest
		/// are shuffled.</summary>
		[OmitIfDefault]
		public List<GUID> deckOrdered;
		[OmitIfDefault]
		public GUID[] StartingInPlayCards;
		public int handsize = 7;
		public int HandCountMax = 9;
		[OmitIfDefault]
		public int PlayerModifiersMax = 4;
		[OmitIfDefault]
		public int TurnTime;
		[OmitIfDefault]
		public int health;
		[OmitIfDefault]
		public int initiative;

		public PlayerSetup()
		{
		}

		/// <summary>The seat plays a copy of the deck's cards, with the deck's path and power (its player modifiers), which the game puts in play.</summary>
		public void ConfigureDeck( Deck deck )
		{
			XDebug.Verify( deck != null, "ConfigureDeck: no deck" );
			this.deck = deck != null && deck.Cards != null ? deck.Cards.Clone() : new CardList();
			foreach ( var relic in deck?.PlayerModifiers ?? new List<GUID>() )
			{
				this.deck.AddCard( relic, 1 );
			}
		}

		public PlayerSetup Clone()
		{
			var clone = (PlayerSetup)MemberwiseClone();
			clone.deck = deck != null ? deck.Clone() : null;
			clone.StartingInPlayCards = StartingInPlayCards != null ? (GUID[])StartingInPlayCards.Clone() : null;
			return clone;
		}

		public override string ToString()
		{
			return string.Format( "PlayerSetup({0} id:{1}{2})", name, id, isAi ? " AI" : "" );
		}
	}
}
