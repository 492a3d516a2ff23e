/*
 * Holds one deck: a card list, a path and a power player modifier, flags, timestamps and
 * per-game-mode win/loss/tie records. When Cards or its inner Cards is null, the count, path,
 * power and color getters fall back to the Digest fields, so a summary-only deck still describes
 * itself. Editing methods first call initCheck to create the CardList, and AddCard and
 * AddCardFromCollection cap counts by the rarity limits from GameDatabase. Validate prunes bad
 * modifiers and cards and recomputes the StandardLegal and Phantom flags. ExportHumanReadable
 * writes name, coverart, path and power lines followed by "count name" lines, and Import reads
 * those keys in the same order.
 */
namespace BrisaTec.Ccg {
	using BrisaTec.Util;
	using static BrisaTec.Util.Json;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Enumerable = System.Linq.Enumerable;

	/// <summary>
	/// Enumerating a Deck yields the CardList entries keyed by card GUID, or nothing when Cards is
	/// null.
	/// </summary>
	public class Deck: IDeck, IEnumerable<KeyValuePair<GUID, CardList.CardInfo>>, IJsonSerializeReceiver {
		public DBID										Dbid;
		public string									Name;
		public GUID										Art;
		public DeckFlags								Flags;
		public DeckCardback								Cardback;
		/// <summary>
		/// Seconds timestamp written by ApplyGameResult; StatsDesc treats any value below 100 as
		/// never set.
		/// </summary>
		public long										LastUsed;
		public long										LastModified;
		/// <summary>
		/// The Digest fields are used only while the card list is not loaded, as in a deck built
		/// from summary data.
		/// </summary>
		public uint										DigestCount;
		public GUID										DigestPathCard;
		public GUID										DigestPowerCard;
		public uint										DigestCardColorFlags;
		/// <summary>
		/// SetPlayerModifier keeps at most one entry per card type, but Validate is what enforces
		/// one path and one power on loaded data.
		/// </summary>
		public List<GUID>								PlayerModifiers;
		public CardList									Cards;
		/// <summary>
		/// Keyed by compact game mode; ApplyGameResult creates the dictionary and each mode's entry
		/// on first use.
		/// </summary>
		public Dictionary<CompactGameMode, WinLossTie>	Record;

		public Deck() {}
		/// <summary>
		/// Zero timestamps and digest count, no flags, Invalid digest cards and a null record.
		/// </summary>
		public Deck(DBID dbid, string name, GUID art) : this(dbid, name, art, default(DeckCardback), 0L, 0L, 0u, DeckFlags.None, GUID.Invalid, GUID.Invalid, 0u) {}
		/// <summary>
		/// Cards and PlayerModifiers stay null here, so until they are set the getters report the
		/// digest values passed in.
		/// </summary>
		public Deck(DBID dbid, string name, GUID art, DeckCardback cardback, long lastUsed, long lastModified, uint digestCount, DeckFlags deckFlags, GUID digestPathCard, GUID digestPowerCard, uint digestCardColorFlags, Dictionary<CompactGameMode, WinLossTie> record = null) {
			this.Dbid = dbid;
			this.Name = name;
			this.Art = art;
			this.Cardback = cardback;
			this.LastModified = lastModified;
			this.LastUsed = lastUsed;
			this.Flags = deckFlags;
			this.DigestCount = digestCount;
			this.DigestPathCard = digestPathCard;
			this.DigestPowerCard = digestPowerCard;
			this.DigestCardColorFlags = digestCardColorFlags;
			this.Record = WinLossTie.Clone(record);
		}

		public uint			Count				=> this.Cards != null ? this.Cards.Count : 0;
		public bool			IsStandardLegal		=> (this.Flags & DeckFlags.StandardLegal) != 0;
		public bool			IsPhantom			=> (this.Flags & DeckFlags.Phantom) != 0;
		public bool			IsFeatured			=> (this.Flags & DeckFlags.Featured) != 0;
		/// <summary>
		/// For example, a deck with Cards null reports DigestCardColorFlags; once cards are loaded
		/// the colors come from the list.
		/// </summary>
		public uint			CardColorFlags		=> (this.Cards != null && this.Cards.Cards != null) ? this.Cards.CardColorFlags : this.DigestCardColorFlags;
		/// <summary>
		/// A phantom deck can be equipped only while QModeEnabled is on; a deck that is not
		/// StandardLegal can never be equipped.
		/// </summary>
		public bool			IsEquippable		=> this.IsStandardLegal && (! this.IsPhantom || ClientController.Instance.QModeEnabled);

		public IEnumerator<KeyValuePair<GUID, CardList.CardInfo>> GetEnumerator() {
			if (this.Cards == null) {
				return Enumerable.Empty<KeyValuePair<GUID, CardList.CardInfo>>().GetEnumerator();
			}
			return this.Cards.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			if (this.Cards == null) {
				return Enumerable.Empty<KeyValuePair<GUID, CardList.CardInfo>>().GetEnumerator();
			}
			return this.Cards.GetEnumerator();
		}

		/// <summary>
		/// LastUsed and LastModified are reset to 0, so StatsDesc shows "-" for the copy, and
		/// Record is not carried over. PlayerModifiers goes into a new list, and Cards is copied
		/// through CardList.Clone.
		/// </summary>
		public Deck Clone(DBID dbid) {
			return new Deck {
				Dbid				= dbid,
				Flags				= this.Flags,
				Name				= this.Name,
				Art					= this.Art,
				Cardback			= this.Cardback,
				LastUsed			= 0L,
				LastModified		= 0L,
				PlayerModifiers		= (this.PlayerModifiers == null) ? null : new List<GUID>(this.PlayerModifiers),
				Cards				= (this.Cards != null) ? this.Cards.Clone() : null,
				DigestCount			= this.DigestCount,
				DigestPathCard		= this.DigestPathCard,
				DigestPowerCard		= this.DigestPowerCard,
				DigestCardColorFlags = this.DigestCardColorFlags
			};
		}

		public void OnBeforeJsonSerialize(OptionFlags flags) {
			if (this.Cards != null) {
				this.Cards.OnBeforeJsonSerialize(flags);
			}
		}

		/// <summary>
		/// After deserialization Cards and PlayerModifiers are non-null. A valid art GUID that
		/// ArtDatabase has no framing for is replaced by Globals.NewDeckArt, while GUID.Invalid is
		/// kept, matching ValidateDeckArt.
		/// </summary>
		public void OnAfterJsonDeserialize(OptionFlags flags) {
			if (this.Cards == null) {
				this.Cards = new CardList();
			}
			this.Cards.OnAfterJsonDeserialize(flags);

			if (this.PlayerModifiers == null) {
				this.PlayerModifiers = new List<GUID>();
			}
			if (! ArtDatabase.Instance.ContainsFraming(this.Art) && this.Art != GUID.Invalid) {
				this.Art = Globals.NewDeckArt;
			}
		}

		/// <summary>
		/// With the list loaded this is the first Path entry in PlayerModifiers, or GUID.Invalid if
		/// there is none.
		/// </summary>
		public GUID PathPlayerModifier {
			get {
				if ((this.Cards == null) || (this.Cards.Cards == null)) {
					return this.DigestPathCard;
				}
				return FindFirstPlayerModifierOfType(this.PlayerModifiers, CardType.Path);
			}
		}

		public GUID PowerPlayerModifier {
			get {
				if ((this.Cards == null) || (this.Cards.Cards == null)) {
					return this.DigestPowerCard;
				}
				return FindFirstPlayerModifierOfType(this.PlayerModifiers, CardType.Power);
			}
		}

		/// <summary>
		/// Returns null when no modifier of that type is equipped.
		/// </summary>
		public CardData GetPlayerModifierOfType(CardType cardType) {
			GUID	findGuid = FindFirstPlayerModifierOfType(this.PlayerModifiers, cardType);
			if (findGuid != GUID.Invalid) {
				return CardDatabase.Instance.GetCardData(findGuid, "");
			}
			return null;
		}

		public void ClearPlayerModifiers() {
			if (this.PlayerModifiers != null) {
				this.PlayerModifiers.Clear();
			}
		}

		public bool HasPlayerModifier(GUID cardguid) {
			if (this.PlayerModifiers == null) {
				return false;
			}
			return this.PlayerModifiers.Contains(cardguid);
		}

		/// <summary>
		/// Only GUIDs found in allowedGuids are applied, so a null allowedGuids applies nothing.
		/// Each applied GUID replaces the existing modifier of its type, and modifiers of other
		/// types stay.
		/// </summary>
		public void SetPlayerModifiers(List<GUID> playerModifiers, ICollection<GUID> allowedGuids = null) {
			if (playerModifiers != null) {
				foreach (GUID guid in playerModifiers) {
					if (allowedGuids != null && allowedGuids.Contains(guid)) {
						SetPlayerModifier(guid);
					}
				}
			}
		}

		/// <summary>
		/// Removes every entry of the same type before appending. For example [PathA, PowerB] plus
		/// PathC gives [PowerB, PathC]. Entries whose card data cannot be found are not removed,
		/// and a card that is neither Path nor Power fails Verify and leaves the list as it was.
		/// </summary>
		public void SetPlayerModifier(GUID cardguid) {
			CardData card = CardDatabase.Instance.GetCardData(cardguid, "");
			if (XDebug.Verify(card != null, XDebug.Param)) {
				if (card.type == CardType.Path || card.type == CardType.Power) {
					if (this.PlayerModifiers == null) {
						this.PlayerModifiers = new List<GUID>();
					}
					this.PlayerModifiers.RemoveAll(
						delegate(GUID entry) {
							CardData data = CardDatabase.Instance.GetCardData(entry, "");
							return XDebug.Verify(data != null, XDebug.Param) && data.type == card.type;
						}
					);
					this.PlayerModifiers.Add(cardguid);
				} else {
					XDebug.Verify(false, XDebug.Param);
				}
			}
		}

		public void CheckDefaultEquippedPlayerModifiers() {
			RelicsData.CheckDefaultEquippedPlayerModifiers(ref this.PlayerModifiers);
		}

		/// <summary>
		/// Returns the first match in list order; entries with no card data fail Verify and are
		/// skipped.
		/// </summary>
		public static GUID FindFirstPlayerModifierOfType(List<GUID> playerModifiers, CardType cardType) {
			if (playerModifiers != null) {
				foreach (GUID cardguid in playerModifiers) {
					CardData card;
					if (XDebug.Verify((card = CardDatabase.Instance.GetCardData(cardguid, "")) != null, XDebug.Param)
						&& card.type == cardType
					) {
						return card.guid;
					}
				}
			}
			return GUID.Invalid;
		}

		public uint GetCardCount(GUID cardguid) {
			if (this.Cards == null) {
				return 0;
			}
			return this.Cards.GetCardCount(cardguid);
		}

		/// <summary>
		/// The return value is the number actually added. For example, with a rarity cap of 3, 2
		/// copies already in the deck and num 4, num becomes min(4, 3 - 2) = 1. Without
		/// limitByRarity no cap is applied, and 0 is returned when CardList.AddCard reports
		/// failure.
		/// </summary>
		public uint AddCard(GUID cardguid, uint num, bool limitByRarity = true) {
			initCheck();

			if (limitByRarity) {
				// Limit add by deck rarity.
				CardData card = CardDatabase.Instance.GetCardData(cardguid, "");
				if (XDebug.Verify(card != null, XDebug.Param)) {
					uint maxCount = GameDatabase.GetMaxCountInDeckByRarity(card.rarity);
					uint numInDeck = this.Cards.GetCardCount(cardguid);
					num = (numInDeck >= maxCount) ? 0 : XMath.Min(num, maxCount - numInDeck);
				}
			}

			if (! this.Cards.AddCard(cardguid, num)) {
				return 0;
			}

			return num;
		}

		public bool RemoveCard(GUID cardguid, uint count = 1) {
			if (this.Cards == null) {
				return false;
			}
			return this.Cards.RemoveCard(cardguid, count);
		}

		/// <summary>
		/// The add happens in full or not at all. For example, with a cap of 2, 1 copy in the deck
		/// and count 2, the total of 3 exceeds the cap and nothing changes. The collection must own
		/// the whole new total, not just count more copies. On success numInDeck is the new total;
		/// after a failed check it holds the current count, or 0 for an invalid GUID.
		/// </summary>
		public bool AddCardFromCollection(CardList collection, GUID cardguid, uint count, out uint numInDeck, bool isMob = false) {
			initCheck();

			numInDeck = 0;
			if (! XDebug.Verify(cardguid.IsValid, XDebug.Param)) {
				return false;
			}

			numInDeck = this.GetCardCount(cardguid);
			CardData cardData = CardDatabase.Instance.GetCardData(cardguid, "");
			if (! XDebug.Verify(cardData != null, XDebug.Param)) {
				return false;
			}

			// Don't go over max allowed for deck based on rarity.
			if ((numInDeck + count) > GameDatabase.GetMaxCountInDeckByRarity(cardData.rarity)) {
				return false;
			}

			// Check if there are enough cards in collection to add.
			if (collection != null && collection.GetCardCount(cardguid) < (numInDeck + count)) {
				return false;
			}

			// Update deck.
			numInDeck += count;
			this.SetCardCount(cardguid, numInDeck);

			return true;
		}

		public bool SetCardCount(GUID cardguid, uint num) {
			initCheck();
			return this.Cards.SetCardCount(cardguid, num, false);
		}

		/// <summary>
		/// Replaces the list reference; null is rejected by Verify and the old list is kept.
		/// </summary>
		public void SetAllCards(CardList cards) {
			if (XDebug.Verify(cards != null, XDebug.Param)) {
				this.Cards = cards;
			}
		}

		/// <summary>
		/// Leaves the card count unchanged and only flags the deck when it holds more than num
		/// copies. For example, with 3 copies, num 2 and no Phantom flag, Phantom is set and true
		/// is returned. StandardLegal is cleared only when the deck also has fewer than 40 cards,
		/// and true means Phantom was newly set.
		/// </summary>
		public bool SetCardMax(ILog log, GUID cardguid, uint num) {
			initCheck();
			if (this.Cards.GetCardCount(cardguid) > num) {
				bool tagPhantom = false;
				if (!this.IsPhantom) {	// only update if we don't already have the deck phantom flag
					this.Flags |= DeckFlags.Phantom;
					tagPhantom = true;
				}
				if (this.IsStandardLegal && this.Cards.Count < 40u) {
					this.Flags &= ~DeckFlags.StandardLegal;
					log.Log(string.Format("SetCardMax() Deck not legal. DeckId:{0}; Name:{1}", this.Dbid, this.Name), XDebug.Param);
				}
				return tagPhantom;
			}
			return false;
		}

		/// <summary>
		/// Every field goes through the same digest fallbacks as the getters, so a summary-only
		/// deck round-trips its stored digest.
		/// </summary>
		public DeckDigest GetDigest() {
			return new DeckDigest(this.Dbid, this.Name, this.Art) {
				Count				= (this.Cards == null || this.Cards.Cards == null) ? this.DigestCount : this.Cards.Count,
				PathCard			= this.PathPlayerModifier,
				PowerCard			= this.PowerPlayerModifier,
				CardColorFlags		= this.CardColorFlags,
				Flags				= this.Flags
			};
		}

		/// <summary>
		/// Lazily creates the list so the editing methods can use Cards without null checks.
		/// </summary>
		private void initCheck() {
			if (this.Cards == null) {
				this.Cards = new CardList();
			}
		}

		// Update local result record of this deck.
		public bool ApplyGameResult(GameResultPlayer playerResult) {
			if (! XDebug.Verify(playerResult != null, XDebug.Param)) {
				return false;
			}

			// LastUsed is updated even when the mode is Invalid and no record is kept.
			this.LastUsed = XTime.Seconds;

			CompactGameMode mode = playerResult.CompactGameMode;
			if (mode != CompactGameMode.Invalid) {
				if (this.Record == null) {
					this.Record = new Dictionary<CompactGameMode, WinLossTie>();
				}

				WinLossTie record;
				if (! this.Record.TryGetValue(mode, out record)) {
					record = new WinLossTie();
					this.Record.Add(mode, record);
				}

				record.RecordResult(playerResult);
			}

			return true;
		}

		/// <summary>
		/// Wins, losses and ties are summed across all game modes before formatting.
		/// </summary>
		public string StatsDesc {
			get {
				uint w = 0;
				uint l = 0;
				uint t = 0;
				if (this.Record != null) {
					foreach (WinLossTie wlt in this.Record.Values) {
						w += wlt.W;
						l += wlt.L;
						t += wlt.T;
					}
				}
				string built = LastModified < 100 ? "-" : Localization.GetFormatted("DeckStatsDate", new object[] { XTime.TimestampSecondsToDateTime(this.LastModified) });
				string used = LastUsed < 100 ? "-" : Localization.GetFormatted("DeckStatsDate", new object[] { XTime.TimestampSecondsToDateTime(this.LastUsed) });
				return Localization.GetFormatted("DeckStats", new object[] { w, l, t, built, used });
			}
		}

		//---------------------------------------------------------------------
		public static bool ValidateDeckName(string name) {
			// Accepts 1 to 40 characters taken only from the letters, digits, space and symbols in
			// the literal.
			if (string.IsNullOrEmpty(name) || (name.Length > 40)) {
				return false;
			}
			foreach (char c in name) {
				if ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !@#$%^&*()-_+<>?".IndexOf(c) < 0) {
					return false;
				}
			}
			return true;
		}

		public static bool ValidateDeckArt(GUID art) {
			return art == GUID.Invalid || ArtDatabase.Instance.ContainsFraming(art);

		}

		//---------------------------------------------------------------------
		public static bool ValidateName(string name) {
			// Unlike ValidateDeckName, this accepts an empty string and rejects only null or more
			// than 40 characters.
			if (name == null || (name.Length > 40)) {
				return false;
			}
			foreach (char c in name) {
				if ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !@#$%^&*()-_+<>?".IndexOf(c) < 0) {
					return false;
				}
			}

			return true;
		}

		//---------------------------------------------------------------------
		//Determine if a deck is in a valid state
		public void Validate(CardList collection, HashSet<GUID> relics, bool isMob, GameSettings gameSettings) {
			// Remove various flags.
			this.Flags &= ~(DeckFlags.Pending | DeckFlags.StandardLegal);

			bool collectionPhantom = false;

			// Remove invalid PlayerModifiers and compute some deck data.
			if (this.PlayerModifiers != null) {
				List<GUID> pruneGuids = null;

				uint pathCount = 0;
				uint powerCount = 0;
				// Keeps the first Power and the first Path in list order. Later ones, unknown
				// GUIDs and other card types are queued and removed after the loop, because a List
				// cannot be changed while foreach enumerates it.
				foreach (GUID cardguid in this.PlayerModifiers) {
					CardData card = CardDatabase.Instance.GetCardData(cardguid, "");
					if (card == null) {
						XDebug.LogWarning("DeckList.Validate() - invalid player modifier guid:{0}", cardguid);
						addToPruneList(ref pruneGuids, cardguid);
						continue;
					}

					if (card.type == CardType.Power) {
						// Should only be one power.
						if (++powerCount > 1) {
							XDebug.LogWarning(string.Format("DeckList.Validate() - too many powers:{0}", card));
							addToPruneList(ref pruneGuids, cardguid);
							continue;
						}
					} else if (card.type == CardType.Path) {
						// Should only be one path.
						if (++pathCount > 1) {
							XDebug.LogWarning(string.Format("DeckList.Validate() - too many paths:{0}", card));
							addToPruneList(ref pruneGuids, cardguid);
							continue;
						}
					} else {
						XDebug.LogWarning(string.Format("DeckList.Validate() - invalid player modifier type:{0}", card));
						addToPruneList(ref pruneGuids, cardguid);
						continue;
					}

					// An equipped modifier missing from the owned relics makes the deck phantom; a
					// null relics set skips the check.
					if (relics != null && !relics.Contains(cardguid)) {
						collectionPhantom = true;
					}
				}

				if (pruneGuids != null) {
					foreach (GUID cardguid in pruneGuids) {
						this.PlayerModifiers.Remove(cardguid);
					}
				}
			}

			// Remove invalid cards and compute some deck data.
			if (this.Cards != null) {
				// Each entry pairs a GUID with its new count, where 0 removes the card and a
				// positive value clamps it. The counts are applied after enumeration.
				List<STuple<GUID, uint>>	pruneCounts = null;

				foreach (KeyValuePair<GUID, CardList.CardInfo> pair in this.Cards) {
					GUID cardguid = pair.Key;
					CardData card = CardDatabase.Instance.GetCardData(cardguid, "");
					if (card == null) {
						XDebug.LogWarning("DeckList.Validate() - invalid card guid:{0}", cardguid);
						addToPruneList(ref pruneCounts, cardguid, 0);
						continue;
					}

					if (!isMob && !CardSetData.IsInCurrentRotation(gameSettings, card)) {
						XDebug.LogWarning($"DeckList.Validate() - {card} is not in current rotation");
						addToPruneList(ref pruneCounts, cardguid, 0);
						continue;
					}

					uint cardCount = pair.Value.Count;
					// Count is unsigned, so this test matches only a zero count.
					if (cardCount <= 0) {
						XDebug.LogWarning(string.Format("DeckList.Validate() - {0} has invalid count: {1}", card, cardCount));
						addToPruneList(ref pruneCounts, cardguid, 0);
						continue;
					}

					// Validate quantity based on rarity cap.
					uint maxCount = GlobalSingleton<GameDatabase>.Instance.gameData.MaxCountInDeckByRarity[(int)card.rarity];
					// For example, with a rarity cap of 2 and 3 copies, the entry is queued at 2,
					// and the collection check below uses the clamped 2.
					if (!isMob && (cardCount > maxCount)) {
						XDebug.LogWarning("DeckList.Validate() - greater than rarity max guid:{0}", cardguid);
						cardCount = maxCount;
						addToPruneList(ref pruneCounts, cardguid, cardCount);
					}

					// Verify enough cards in collection to fill deck.
					if (!isMob && collection != null) {
						uint numInCollection = collection.GetCardCount(pair.Key);
						if (cardCount > numInCollection) {
							collectionPhantom = true;
						}
					}

					// Outside mob decks, CorePurple cards make the deck phantom unless
					// PurpleIsCore is on.
					if (! isMob && ! MTSingleton<CardDatabase>.Instance.PurpleIsCore && card.set == CardSet.CorePurple) {
						collectionPhantom = true;
					}
				}

				if (pruneCounts != null) {
					foreach (STuple<GUID, uint> prune in pruneCounts) {
						this.Cards.SetCardCount(prune.Item1, prune.Item2);
					}
				}

				// Legality uses the count after pruning; for example, 41 cards with one card
				// clamped from 3 to 2 leaves 40 and stays legal. Mob decks are always legal and
				// never marked phantom here. Neither flag is set when Cards is null, even if a
				// modifier set collectionPhantom.
				if (isMob || (this.Cards.Count >= 40u)) {
					this.Flags |= DeckFlags.StandardLegal;
				}
				if (!isMob && collectionPhantom) {
					this.Flags |= DeckFlags.Phantom;
				}
			}
		}

		/// <summary>
		/// Allocates the list only on the first prune, so a valid deck allocates nothing.
		/// </summary>
		private static void addToPruneList(ref List<GUID> pruneList, GUID guid) {
			if (pruneList == null) {
				pruneList = new List<GUID>();
			}
			pruneList.Add(guid);
		}

		private static void addToPruneList(ref List<STuple<GUID, uint>> pruneList, GUID guid, uint count) {
			if (pruneList == null) {
				pruneList = new List<STuple<GUID, uint>>();
			}
			pruneList.Add(new STuple<GUID, uint>(guid, count));
		}

		/// <summary>
		/// Pairs card data with its count so the export can sort by card data before writing.
		/// </summary>
		private class ListEntry {
			public CardData	Data;
			public int		Count;

			public ListEntry(CardData data, int count) {
				this.Data = data;
				this.Count = count;
			}
		}

		/// <summary>
		/// The key order written here is the order Import reads. Path and power are written as
		/// "none" when their names cannot be found, and coverart is the English name of the first
		/// card whose deckArt equals Art.
		/// </summary>
		public string ExportHumanReadable() {
			StringBuilder builder = new StringBuilder();

			GUID pathGuid = this.PathPlayerModifier;
			string path = MTSingleton<CardDatabase>.Instance.GetEnglishCardNameFromGuid(pathGuid);
			GUID powerGuid = this.PowerPlayerModifier;
			string power = MTSingleton<CardDatabase>.Instance.GetEnglishCardNameFromGuid(powerGuid);

			if (!string.IsNullOrEmpty(this.Name)) {
				builder.AppendFormat("name: {0}\r\n", this.Name);
			}
			if (this.Art.IsValid) {
				string coverArt = MTSingleton<CardDatabase>.Instance.GetEnglishCardNameFromGuid(
					MTSingleton<CardDatabase>.Instance.byguid.FirstOrDefault(entry => entry.Value.deckArt == this.Art).Key
				);
				if (!string.IsNullOrEmpty(coverArt)) {
					builder.AppendFormat("coverart: {0}\r\n", coverArt);
				}
			}

			builder.AppendFormat("path: {0}\r\n", (path == null) ? "none" : path.CultureInvariant());
			builder.AppendFormat("power: {0}\r\n", (power == null) ? "none" : power.CultureInvariant());

			List<ListEntry>	list = new List<ListEntry>();
			if (this.Cards != null) {
				foreach (KeyValuePair<GUID, CardList.CardInfo> entry in this.Cards) {
					CardData card = MTSingleton<CardDatabase>.Instance.GetCardData(entry.Value.CardGuid, "");
					// Entries with no card data, a zero count or a count of 100 or more are left
					// out.
					if (card != null && entry.Value.Count > 0 && entry.Value.Count < 100) {
						list.Add(new ListEntry(card, (int)entry.Value.Count));
					}
					// The list is sorted by CardData.Sort, so its final order follows card data,
					// not dictionary order.
					list.Sort(
						delegate(ListEntry a, ListEntry b) {
							return CardData.Sort(a.Data, b.Data);
						}
					);
				}
			}
			foreach (ListEntry entry in list) {
				string name = MTSingleton<CardDatabase>.Instance.GetEnglishCardNameFromGuid(entry.Data.guid);
				if (name != null) {
					builder.AppendFormat("{0} {1}\r\n", entry.Count, name.CultureInvariant());
				}
			}

			return builder.ToString();
		}
		/// <summary>
		/// Returns null for empty input; otherwise the deck starts as "Deck" with no art. Each
		/// field line ends at a newline or at "//", and the at position moves forward as keys are
		/// read. A name longer than 40 characters is ignored.
		/// </summary>
		public static Deck Import(string str) {
			if (string.IsNullOrEmpty(str)) {
				return null;
			}

			Deck deck = new Deck(DBID.Invalid, "Deck", GUID.Invalid, default(DeckCardback), 0L, 0L, 0u, DeckFlags.None, GUID.Invalid, GUID.Invalid, 0u, null);
			int at = 0;
			List<string> delimiters = new List<string>() { "\n", "//" };

			// Get name
			string match;
			string name = XString.ReadToDelimiter("name:", str, delimiters, ref at, out match);
			if (!string.IsNullOrEmpty(name) && name.Length <= 40) {
				deck.Name = name;
			}

			string coverart = XString.ReadToDelimiter("coverart:", str, delimiters, ref at, out match);
			if (!string.IsNullOrEmpty(coverart)) {
				// The coverart text is resolved to a card, and that card's deckArt becomes the
				// deck art.
				GUID art = MTSingleton<CardDatabase>.Instance.GetCardGuidFromImport(coverart);
				if (art != GUID.Invalid) {
					CardData card = MTSingleton<CardDatabase>.Instance.GetCardData(art, "");
					if (card != null) {
						deck.Art = card.deckArt;
					}
				}
			}

			string path = XString.ReadToDelimiter("path:", str, delimiters, ref at, out match);
			if (!string.IsNullOrEmpty(path)) {
				GUID guid = MTSingleton<CardDatabase>.Instance.GetCardGuidFromImport(path);
				if (guid != GUID.Invalid) {
					deck.SetPlayerModifier(guid);
				}
			}

			string power = XString.ReadToDelimiter("power:", str, delimiters, ref at, out match);
			if (!string.IsNullOrEmpty(power)) {
				GUID guid = MTSingleton<CardDatabase>.Instance.GetCardGuidFromImport(power);
				if (guid != GUID.Invalid) {
					deck.SetPlayerModifier(guid);
				}
			}

			// Runs after any path or power from the text has been set and before the card lines
			// are read.
			deck.CheckDefaultEquippedPlayerModifiers();

			// Get cards.
			while (at < str.Length) {
				// Card reading stops when no further segment can be read or at passes the end of
				// the string.
				string line = XString.ReadToDelimiter(null, str, delimiters, ref at, out match);
				if (line == null) {
					break;
				}
				int cardPos = 0;
				string count = XString.ReadToDelimiter(null, line, ' ', ref cardPos);
				int number;
				// A line counts only when it starts with a count from 1 to 4 followed by a space
				// and a name, such as "3 name". AddCard still applies the rarity cap, and names
				// that do not resolve to card data are skipped.
				if (int.TryParse(count, out number) && number > 0 && number <= 4 && cardPos < line.Length) {
					string cardname = line.Substring(cardPos);
					GUID cardguid = MTSingleton<CardDatabase>.Instance.GetCardGuidFromImport(cardname);
					if (cardguid != GUID.Invalid && (MTSingleton<CardDatabase>.Instance.GetCardData(cardguid, "") != null)) {
						deck.AddCard(cardguid, (uint)number);
					}
				}
			}

			return deck;
		}
	}
}
