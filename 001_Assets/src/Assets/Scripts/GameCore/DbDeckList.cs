/*
 * Stores a player's deck as a persisted record and converts it to and from Deck. It clamps added
 * cards by rarity, keeps the Phantom and StandardLegal flags, and repairs cardback and modifiers
 * after JSON loading. WinLossTie keeps per-game-mode results, including a current and a best run
 * of wins.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class DbDeck : ISequencedPersistenceData, IJsonSerializeReceiver, IDeck
	{
		public long PersistenceSequenceNumber;

		public DBID Dbid;
		public DBID Owner;
		public string Name;
		public GUID Art;
		public DeckCardback Cardback;
		public List<GUID> PlayerModifiers;
		public CardList Cards;
		public DeckFlags Flags;

		private DbDeck() { } //For Json.FromJson<DbDeck>()

		/// <summary>
		/// The modifier list is copied and the card list cloned, so the record shares neither with
		/// the caller; null modifiers stay null, and cards must be non-null because Clone is called
		/// on it.
		/// </summary>
		public DbDeck(DBID dbid, DBID owner, string name, GUID art, DeckCardback cardback, List<GUID> playerModifiers, CardList cards, DeckFlags flags)
		{
			Dbid = dbid;
			Owner = owner;
			Name = name;
			Art = art;
			Cardback = cardback;
			if (playerModifiers != null)
			{
				PlayerModifiers = new List<GUID>(playerModifiers);
			}
			Cards = cards.Clone();
			Flags = flags;
		}

		public bool IsPhantom { get { return (Flags & DeckFlags.Phantom) != DeckFlags.None; } }
		public bool IsStandardLegal { get { return (Flags & DeckFlags.StandardLegal) != DeckFlags.None; } }

		long ISequencedPersistenceData.PersistenceSequenceNumber
		{
			get { return PersistenceSequenceNumber; }
			set { PersistenceSequenceNumber = value; }
		}

		/// <summary>
		/// Both this and Count report 0 when there is no card list.
		/// </summary>
		public uint CardColorFlags { get { return Cards != null ? Cards.CardColorFlags : 0; } }
		public GUID PathCard { get { return Deck.FindFirstPlayerModifierOfType(PlayerModifiers, CardType.Path); } }
		public GUID PowerCard { get { return Deck.FindFirstPlayerModifierOfType(PlayerModifiers, CardType.Power); } }
		public uint Count { get { return Cards != null ? Cards.Count : 0; } }

		/// <summary>
		/// A null digest gives zero timestamps and no record. Cards are rebuilt entry by entry,
		/// keeping only entries whose key equals the entry's CardGuid and skipping a GUID that is
		/// already set.
		/// </summary>
		public Deck ToDeck(DbDeckList.Entry digest)
		{
			long lastUsed = 0;
			long lastModified = 0;
			Dictionary<CompactGameMode, WinLossTie> record = null;
			if (digest != null)
			{
				lastUsed = digest.LastUsed;
				lastModified = digest.LastModified;
				record = digest.Record;
			}
			var deck = new Deck(Dbid, Name, Art, Cardback, lastUsed, lastModified, Count, Flags, PathCard, PowerCard, CardColorFlags, record);
			if (PlayerModifiers != null)
			{
				deck.PlayerModifiers = new List<GUID>(PlayerModifiers);
			}
			if (Cards != null)
			{
				deck.Cards = new CardList();
				foreach (var kvp in Cards)
				{
					if (XDebug.Verify(kvp.Key == kvp.Value.CardGuid && deck.Cards.GetCardCount(kvp.Key) == 0))
					{
						deck.Cards.SetCardCount(kvp.Key, kvp.Value.Count);
					}
				}
			}
			return deck;
		}

		/// <summary>
		/// Returns null for an invalid owner; a deck without a DBID gets a newly generated deck
		/// DBID.
		/// </summary>
		public static DbDeck FromDeck(Deck deck, DBID owner)
		{
			if (!XDebug.Verify(owner != DBID.Invalid)) return null;
			return new DbDeck(deck.Dbid == DBID.Invalid ? DBID.Generate(DBID.Class.Deck) : deck.Dbid,
							owner,
							deck.Name,
							deck.Art,
							deck.Cardback,
							deck.PlayerModifiers,
							deck.Cards,
							deck.Flags);
		}

		/// <summary>
		/// Both overloads create the list on first use, which is why it is passed by ref.
		/// </summary>
		private static void addToPruneList(ref List<GUID> pruneList, GUID guid)
		{
			if (pruneList == null)
			{
				pruneList = new List<GUID>();
			}
			pruneList.Add(guid);
		}

		private static void addToPruneList(ref List<STuple<GUID, uint>> pruneList, GUID guid, uint count)
		{
			if (pruneList == null)
			{
				pruneList = new List<STuple<GUID, uint>>();
			}
			pruneList.Add(new STuple<GUID, uint>(guid, count));
		}

		public uint GetCardCount(GUID cardguid)
		{
			if (Cards == null)
				return 0;
			return Cards.GetCardCount(cardguid);
		}

		/// <summary>
		/// Returns false with no card list or when the card's count is already at or below num.
		/// Otherwise it sets Phantom and, for a standard-legal deck under 40 cards, clears
		/// StandardLegal and logs it; the result is true if either flag changed. E.g. count 3, num
		/// 2, not yet phantom: Phantom is set and the result is true.
		/// </summary>
		public bool SetCardMax(ILog log, GUID cardguid, uint num)
		{
			if (Cards == null)
				return false;
			if (Cards.GetCardCount(cardguid) <= num)
				return false;

			var retBool = false;

			if (!IsPhantom)
			{
				Flags |= DeckFlags.Phantom;
				retBool = true;
			}
			if (IsStandardLegal && Cards.Count < 40)
			{
				Flags &= ~DeckFlags.StandardLegal;
				log.Log(string.Format("SetCardMax() Deck not legal. DeckId:{0}; Name:{1}", Dbid, Name));
				retBool = true;
			}

			return retBool;
		}

		/// <summary>
		/// With limitByRarity the request is clamped to the room left under the rarity maximum: max
		/// 2, held 1, asked 3 gives Math.Min(3, 1) = 1; held 2 gives 0. The clamped count is
		/// returned, or 0 if CardList.AddCard fails.
		/// </summary>
		public uint AddCard(GUID cardguid, uint num, bool limitByRarity = true)
		{
			if (Cards == null)
			{
				Cards = new CardList();
			}

			if (limitByRarity)
			{
				var carddata = MTSingleton<CardDatabase>.Instance.GetCardData(cardguid);
				if (XDebug.Verify(carddata != null))
				{
					var rarityMax = BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.gameData.MaxCountInDeckByRarity[(int)carddata.rarity];
					var numcur = Cards.GetCardCount(cardguid);
					num = (numcur >= rarityMax) ? 0 : Math.Min(num, rarityMax - numcur);
				}
			}

			if (!Cards.AddCard(cardguid, num))
			{
				return 0;
			}

			return num;
		}

		public void OnBeforeJsonSerialize(Json.OptionFlags flags)
		{
		}

		/// <summary>
		/// Ensures a card list exists and resets any cardback part unknown to the world database to
		/// GUID.Invalid, then passes the modifier list by ref to
		/// RelicsData.CheckDefaultEquippedPlayerModifiers.
		/// </summary>
		public void OnAfterJsonDeserialize(Json.OptionFlags flags)
		{
			if (Cards == null)
			{
				Cards = new CardList();
			}

			var worldDbCardbacks = MTSingleton<WorldDatabase>.Instance.GetCardbacks().ByGuid;

			if (!worldDbCardbacks.ContainsKey(Cardback.CardbackBackground))
			{
				Cardback.CardbackBackground = GUID.Invalid;
			}

			if (!worldDbCardbacks.ContainsKey(Cardback.CardbackTrim))
			{
				Cardback.CardbackTrim = GUID.Invalid;
			}

			RelicsData.CheckDefaultEquippedPlayerModifiers(ref PlayerModifiers);
		}
	}

	public class WinLossTie
	{
		public uint W;
		public uint L;
		public uint T;
		public uint S;
		public uint mS;

		public WinLossTie()
		{
			W = 0;
			L = 0;
			T = 0;
			S = 0;
			mS = 0;
		}

		public WinLossTie(WinLossTie other)
		{
			W = other.W;
			L = other.L;
			T = other.T;
			S = other.S;
			mS = other.mS;
		}

		/// <summary>
		/// A win raises W and S, and mS keeps the highest S seen; a loss raises L and resets S;
		/// anything else raises T. Example: win, win, loss, win gives S 1, 2, 0, 1 and mS 2.
		/// </summary>
		public void RecordResult(GameResultPlayer playerResult)
		{
			if (playerResult.IsWinner)
			{
				W++;
				S++;
				mS = XMath.Max(S, mS);
			}
			else if (playerResult.IsLoser)
			{
				L++;
				S = 0;
			}
			else
			{
				T++;
			}
		}

		/// <summary>
		/// Null or empty input returns null; otherwise each record is copied, so the clone shares
		/// no counters with the input.
		/// </summary>
		public static Dictionary<CompactGameMode, WinLossTie> Clone(Dictionary<CompactGameMode, WinLossTie> other)
		{
			if (other == null || other.Count == 0)
			{
				return null;
			}
			var otherClone = new Dictionary<CompactGameMode, WinLossTie>();
			foreach (var kvp in other)
			{
				otherClone.Add(kvp.Key, new WinLossTie(kvp.Value));
			}
			return otherClone;
		}
	}
}
