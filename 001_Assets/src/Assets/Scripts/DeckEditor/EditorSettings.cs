using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// What the deck editor edits and what it allows: the deck, the collection and relics that the deck draws from,
	/// and the flags; the player's own decks by default, a run's deck and pool in the Arena and the Gauntlet.
	/// </summary>
	public class EditorSettings
	{
		[Flags]
		public enum EFlags
		{
			None = 0,
			/// <summary>The deck can't be changed.</summary>
			Readonly = 1 << 0,
			/// <summary>The collection is a draft pool.</summary>
			DraftFilter = 1 << 1,
			DisallowImport = 1 << 2,
			DisallowExport = 1 << 3,
			/// <summary>The deck may not hold more copies of a card than the collection (no phantom cards).</summary>
			DisallowOverInclude = 1 << 4,
			DisallowDeckNaming = 1 << 5,
			DisallowRelicSelection = 1 << 6,
			SkipDeckValidation = 1 << 7,
			/// <summary>The collection is the player's own: cards can be crafted and unmade.</summary>
			PlayerCollection = 1 << 8,
			ForceVerticalEditor = 1 << 9,
			ForceHorizontalEditor = 1 << 10,
		}

		public string Title;
		public HashSet<GUID> Relics;
		public CardList Collection;
		public Deck Deck;
		public EFlags Flags;
		public uint MinDeckSize;
		/// <summary>Called when the player leaves the editor; null to go back to the last scene.</summary>
		public Action<DeckEditorUi> BackAction;

		public EditorSettings()
		{
		}

		public EditorSettings(string title, HashSet<GUID> relics, CardList collection, Deck deck, EFlags flags, uint minDeckSize,
			Action<DeckEditorUi> backAction)
		{
			Title = title;
			Relics = relics;
			Collection = collection;
			Deck = deck;
			Flags = flags;
			MinDeckSize = minDeckSize;
			BackAction = backAction;
		}

		public bool IsPlayerCollection { get { return (Flags & EFlags.PlayerCollection) != 0; } }

		/// <summary>Edits a deck of the player with the player's collection and relics.</summary>
		public void ResetToDefault()
		{
			ClientController client = GlobalSingleton<ClientController>.Instance;
			Title = "Title_DeckEditor";
			Relics = client.HasRelics ? client.UnlockedRelics : null;
			Collection = client.Collection;
			Deck = null;
			Flags = EFlags.PlayerCollection;
			MinDeckSize = (uint)client.MinDeckSize;
			BackAction = null;
		}
	}
}
