using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>How the deck editor is opened: its title, the cards and relics it offers, the deck edited, what it allows, and what its back button does.</summary>
	public class EditorSettings
	{
		[Flags]
		public enum EFlags
		{
			None = 0,
			/// <summary>The cards offered are the player's collection (else Collection).</summary>
			PlayerCollection = 1 << 0,
			/// <summary>The deck may be looked at, not changed.</summary>
			Readonly = 1 << 1,
			/// <summary>The collection is a draft's picks.</summary>
			DraftFilter = 1 << 2,
			DisallowImport = 1 << 3,
			DisallowExport = 1 << 4,
			DisallowDeckNaming = 1 << 5,
			DisallowRelicSelection = 1 << 6,
			/// <summary>A card may not be put in more times than the collection has it.</summary>
			DisallowOverInclude = 1 << 7,
			SkipDeckValidation = 1 << 8,
			ForceVerticalEditor = 1 << 9,
			ForceHorizontalEditor = 1 << 10,
		}

		/// <summary>The smallest deck of constructed play.</summary>
		private const uint DefaultMinDeckSize = 40;

		public string Title;
		public HashSet<GUID> Relics;
		public CardList Collection;
		public Deck Deck;
		public EFlags Flags;
		public uint MinDeckSize;
		public Action<DeckEditorUi> BackAction;

		public EditorSettings()
		{
		}

		public EditorSettings(string title, HashSet<GUID> relics, CardList collection, Deck deck, EFlags flags, uint minDeckSize, Action<DeckEditorUi> backAction)
		{
			Title = title;
			Relics = relics;
			Collection = collection;
			Deck = deck;
			Flags = flags;
			MinDeckSize = minDeckSize;
			BackAction = backAction;
		}

		/// <summary>The settings of editing one of the player's own decks from the collection.</summary>
		public void ResetToDefault()
		{
			Title = "Title_Collection";
			Relics = null;
			Collection = null;
			Deck = null;
			Flags = EFlags.PlayerCollection;
			MinDeckSize = DefaultMinDeckSize;
			BackAction = null;
		}
	}
}
