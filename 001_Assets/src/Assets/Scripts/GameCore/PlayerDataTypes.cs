/*
 * Defines the player data types: login details kept between sessions, a do-nothing entity adapter
 * that wraps player data, a cardback pair, a deck summary, win and brawl-adjustment tracking,
 * per-ability tooltip visibility stored as bit masks, and a daily reset of bonus counters.
 * UserSettings.Init must run before any tooltip lookup. It fills a static map from ability GUID to
 * bit index, and every UserSettings instance shares that map. A set tooltip bit marks a hidden
 * tooltip, so a settings object with no bits set shows every tooltip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;
namespace BrisaTec.Ccg
{
	// ---------------------------------- Core Types --------------------------------

	public class PersistedLoginInfo
	{
		public string Email;
		public string PlayerName;
		public DBID AccountId;
		public GUID Portrait;
		public string Token;    // presence indicates prior login
	}

    /// <summary>
    /// Every member returns a neutral value: invalid ids, -1 indices, no card, no lane, no target
    /// and no flags. That lets player data be passed where an ISEntity is expected without looking
    /// like a card. Checksum returns the running value unchanged, so the adapter adds nothing to a
    /// checksum.
    /// </summary>
    internal class PlayerDataSEntityAdapter : ISEntity
    {
        public readonly IPlayerData PlayerData;
        public PlayerDataSEntityAdapter(IPlayerData playerData)
        {
            PlayerData = playerData;
        }

        public IID Iid { get { return IID.Invalid; } }
        public string Desc { get { return "PlayerDataSEntityAdapter"; } }
        public int GetPlayerIdx(SGame sgame) { return -1; }
        public int GetTeamIndex(SGame sgame) { return -1; } // used for playeridx agnostic state.. a move should change this
        public bool HasCard { get { return false; } }

        public SCard SCard { get { return null; } }
        public GUID CardGuid { get { return GUID.Invalid; } }
        public CardData CardData { get { return null; } }
        public SAbilities Abilities { get { return default(SAbilities); } }

        public int Lane { get { return -1; } }
        public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.None; } }
        public ActionTarget BuildActionTarget() { return ActionTarget.None; }
        public void OnAddOrRemoveAbilities(ref AddOrRemoveAbilityContext context) { }
        public bool HasEffectFlag(CardEffectFlagSet flag) { return false; }
        public uint Checksum(uint cur, ChecksumFlags checksumFlags) { return cur; }
        public override string ToString() { return "PlayerDataSEntityAdapter"; }
    }


	// ---------------------------------- Persisted Types --------------------------------

	[Readable]
	public struct DeckCardback
	{
		public GUID CardbackBackground;
		public GUID CardbackTrim;

		/// <summary>
		/// Equality compares both GUIDs. The hash XORs them, so equal cardbacks hash alike, and a
		/// pair with background and trim swapped also gets the same hash.
		/// </summary>
		public static bool operator==(DeckCardback a, DeckCardback b) { return (a.CardbackBackground == b.CardbackBackground && a.CardbackTrim == b.CardbackTrim); }
		public static bool operator !=(DeckCardback a, DeckCardback b) { return (a.CardbackBackground != b.CardbackBackground || a.CardbackTrim != b.CardbackTrim); }
		public override bool Equals(object obj) { if (!(obj is DeckCardback)) return false; return this == ((DeckCardback)obj); }
		public override int GetHashCode() { return (CardbackBackground.GetHashCode() ^ CardbackTrim.GetHashCode()); }
		public DeckCardback(GUID background, GUID trim) { CardbackBackground = background; CardbackTrim = trim; }
	}

	// This class contains more stuff than we'd like, but is still not the entire set of inventory that
	// might need to be downloaded to help deck editing (e.g. Cardbacks, more card inventory stats).
	public class DeckDigest			// DO NOT STORE THESE!
	{
		public DBID			Dbid;
		public string		Name;
		public GUID			Art;
		public uint			Count;
		public GUID			PathCard;
		public GUID			PowerCard;
		public uint			CardColorFlags;
		public DeckFlags	Flags;
		public uint			W, L, T;

		public DeckDigest(DBID dbid, string name, GUID art)
		{
			Dbid = dbid; Name = name; Art = art;
		}
		public bool IsStandardLegal { get { return ((Flags & DeckFlags.StandardLegal) != 0); } }
		public bool IsPhantom { get { return ((Flags & DeckFlags.Phantom) != 0); } }
		public bool IsFeatured { get { return ((Flags & DeckFlags.Featured) != 0); } } 
        /// <summary>
        /// Each flag property tests one bit of Flags. A deck must be StandardLegal to be
        /// equippable, and a Phantom deck qualifies only while
        /// ClientController.Instance.QModeEnabled is set.
        /// </summary>
        public bool IsEquippable { get { return IsStandardLegal && (!IsPhantom || ClientController.Instance.QModeEnabled); } }
    }

	/// <summary>
	/// PlayStats is a struct, so RecordWin and the brawl methods change only the instance they are
	/// called on. If the caller got that instance as a copy, such as from a property getter, the
	/// change is lost unless the copy is written back.
	/// </summary>
	public struct PlayStats
	{
		public Dictionary<MatchType, int> WinsByMatchType;

		// Brawl Level Adjustment
		public int BrawlS;
		public int BrawlT;
		/// <summary>
		/// Sums the win counts across all match types. A null dictionary gives 0.
		/// </summary>
		public int Wins
		{
			get
			{
				var count = 0;
				if (WinsByMatchType != null)
				{
					foreach (var wins in WinsByMatchType.Values)
					{
						count += wins;
					}
				}
				return count;
			}
		}
		
		/// <summary>
		/// Creates the dictionary on the first win. It reads the current count through GetOrAdd and
		/// stores one more. A Brawl win also advances the brawl streak.
		/// </summary>
		public void RecordWin(MatchType matchType)
		{
			if (WinsByMatchType == null)
			{
				WinsByMatchType = new Dictionary<MatchType, int>();
			}

			var wins = WinsByMatchType.GetOrAdd(matchType);
			WinsByMatchType[matchType] = wins + 1;
			if (matchType == MatchType.Brawl)
			{
				recordBrawlWin();
			}
		}

		public const int MaxBrawlS = 3;
		public const int MinBrawlS = -8;

		/// <summary>
		/// BrawlT acts as a win streak. A negative value is reset to 0 before the increment. When
		/// the streak reaches MaxBrawlS, it restarts at 0 and BrawlS rises by one, clamped to the
		/// range -8 to 3. For example, with BrawlS 0 and BrawlT 2, a win makes BrawlT 3, so BrawlT
		/// returns to 0 and BrawlS becomes 1.
		/// </summary>
		public void recordBrawlWin()
		{
			if (BrawlT < 0)
			{
				BrawlT = 0;
			}
			++BrawlT;
			if (BrawlT == MaxBrawlS)
			{
				BrawlT = 0;
				BrawlS = XMath.Clamp(BrawlS + 1, MinBrawlS, MaxBrawlS);
			}
		}

		/// <summary>
		/// A loss clears any positive streak and lowers BrawlS at once, clamped at MinBrawlS, so
		/// from -8 another loss leaves -8. A BrawlT at or below zero is left as it is.
		/// </summary>
		public void RecordBrawlLoss()
		{
			if (BrawlT > 0)
			{
				BrawlT = 0;
			}

			BrawlS = XMath.Clamp(BrawlS - 1, MinBrawlS, MaxBrawlS);
		}

		public int BrawlLevelModifier { get { return BrawlS; } }
	}

	[Readable]
	public class UserSettings
	{
		[OmitIfDefault]
		public Dictionary<int, ulong> Tooltips;

		public uint LastSavedCRC { get; set; }
		/// <summary>
		/// Starts from 0 and folds in the entry count, then each key and mask. The count and keys
		/// are cast to float first. A null dictionary gives 0, and the result depends on the
		/// dictionary's enumeration order.
		/// </summary>
		public uint CalculateCRC()
		{
			uint crc = 0;
			if (Tooltips != null)
			{
				crc = CRC32.Add((float)Tooltips.Count, crc);
				foreach (var kvp in Tooltips)
				{
					crc = CRC32.Add((float)kvp.Key, crc);
					crc = CRC32.Add(kvp.Value, crc);
				}
			}
			return crc;
		}
		public void OnReceive()
		{
			// Records the CRC of the settings as received. A later CalculateCRC that differs from
			// LastSavedCRC indicates the tooltips have changed since then.
			LastSavedCRC = CalculateCRC();
		}

		/// <summary>
		/// Static and shared by all instances. It stays null until Init builds it.
		/// </summary>
		static Dictionary<GUID, int> abilityToFlagLookup;

		/// <summary>
		/// Locks on the ability database and builds a fresh map, giving the named abilities bit
		/// indices 0 through 37. All of these fit in word 0 of Tooltips.
		/// </summary>
		public static void Init(CardAbilityDatabase abilitydb)
		{
			if (!XDebug.Verify(abilitydb != null, ParamGuard._, @"D:\Jenkins\workspace\CCGGit_branches_v15.2\CCG\Assets\Scripts\GameCore\PlayerData.s.cs", 259)) return;

			lock (abilitydb)
			{
				abilityToFlagLookup = new Dictionary<GUID, int>();

				int maxindex = 0;
				init(abilitydb, abilityToFlagLookup, "Stealth", 0, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Pawn", 1, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Invulnerable", 2, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Defender", 3, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Backline", 4, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Agile", 5, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Warded", 6, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "DamageReduction", 7, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Frailty", 8, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Swift", 9, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Haste", 10, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "FirstStrike", 11, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "DoubleStrike", 12, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Overrun", 13, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "DeathTouch", 14, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Piercing", 15, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Blast", 16, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Slayer", 17, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Regenerate", 18, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "LifeLink", 19, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Teleport", 20, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Immobile", 21, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Stunned", 22, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Focused", 23, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Unsilenceable", 24, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Silenced", 25, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Blight", 26, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Awaken", 27, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Demise", 28, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Banish", 29, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Breach", 30, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Sap", 31, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Empower", 32, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "ActionCost", 33, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Energy", 34, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "RestoreAction", 35, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Divination", 36, ref maxindex);
				init(abilitydb, abilityToFlagLookup, "Pursuit", 37, ref maxindex);
			}
		}

		/// <summary>
		/// If the name is not found or resolves to an invalid GUID, Verify fails and the ability
		/// gets no entry, so its tooltip always shows. If two names resolved to the same GUID,
		/// Dictionary.Add would throw on the second.
		/// </summary>
		static void init(CardAbilityDatabase abilitydb, Dictionary<GUID, int> lookup, string abilityName, int flagIndex, ref int maxIndex)
		{
			var cardData = abilitydb.GetByName(abilityName);
			if (XDebug.Verify(cardData != null && cardData.guid != GUID.Invalid, ParamGuard._, @"D:\Jenkins\workspace\CCGGit_branches_v15.2\CCG\Assets\Scripts\GameCore\PlayerData.s.cs", 312))
			{
				lookup.Add(cardData.guid, flagIndex);
				if (flagIndex > maxIndex) maxIndex = flagIndex;
			}
		}

		/// <summary>
		/// True only for abilities that Init registered. Init must have run, because the static map
		/// is dereferenced directly.
		/// </summary>
		public static bool HasShowTooltipSetting(GUID abilityguid)
		{
			return abilityToFlagLookup.ContainsKey(abilityguid);
		}

		/// <summary>
		/// An unregistered ability returns with no change. If value is false and there is no
		/// dictionary yet, one is created. For flagIndex 9 and value false, keyIndex is 0 and the
		/// shift is 9: a missing word 0 is added as 512, and an existing word gets bit 512 ORed in.
		/// A value of true clears that bit and keeps the word even if it drops to zero.
		/// </summary>
		public void SetShowTooltip(GUID abilityguid, bool value)
		{
			int flagIndex = 0;
			if (!XDebug.Verify(abilityToFlagLookup != null && abilityToFlagLookup.TryGetValue(abilityguid, out flagIndex), ParamGuard._, @"D:\Jenkins\workspace\CCGGit_branches_v15.2\CCG\Assets\Scripts\GameCore\PlayerData.s.cs", 332)) return;

			if (Tooltips == null)
			{
				if (value) return; // if value is true and we dont have any customizations to tooltip, we dont need to create anything
				Tooltips = new Dictionary<int, ulong>();
			}

			var keyIndex = flagIndex / 64;
			var shiftIndex = flagIndex % 64;
			ulong flagValue;
			if (!Tooltips.TryGetValue(keyIndex, out flagValue))
			{
				// if it's not there , then add it and turn off the bit.
				if (!value)
				{
					Tooltips.Add(keyIndex, 1ul << shiftIndex);
				}
			}
			else
			{
				// if it is there, flip the bit on or off
				// If it is there the bit should be off
				if (!value)
				{
					Tooltips[keyIndex] = (flagValue) | (1ul << shiftIndex);
				}
				else // turn it back on
				{
					Tooltips[keyIndex] = (flagValue & ~(1ul << shiftIndex));
				}
			}
		}

		/// <summary>
		/// Returns false only when the ability's bit is set. An unregistered ability, null Tooltips
		/// or a missing word all mean the tooltip shows. For example, flagIndex 9 with word 0 equal
		/// to 512 gives false.
		/// </summary>
		public bool GetShowTooltip(GUID abilityguid)
		{
			int flagIndex;
			if (!XDebug.Verify(abilityToFlagLookup != null, ParamGuard._, @"D:\Jenkins\workspace\CCGGit_branches_v15.2\CCG\Assets\Scripts\GameCore\PlayerData.s.cs", 371) || !abilityToFlagLookup.TryGetValue(abilityguid, out flagIndex))
			{
				return true; // we dont know about this ability, just assume it should show.
			}

			if (Tooltips == null) return true; // we dont have any customizations, then we should show the tooltip

			var keyIndex = flagIndex / 64;
			ulong flagValue;
			if (!Tooltips.TryGetValue(keyIndex, out flagValue)) return true;

			// If it is there the bit should be off
			var shiftIndex = flagIndex % 64;
			return ((flagValue & (1ul << shiftIndex)) == 0);
		}
	}

	public static class IPlayerDataExtensions
	{
        /// <summary>
        /// Compares the player's last refresh with the time GameSettings returns for this server
        /// time. If the stored time is the same or later, it returns false and changes nothing.
        /// Otherwise it stores the new time, zeroes the daily bonus and win counters, and returns
        /// true. A second call in the same period therefore returns false, so the counters reset
        /// only once per refresh time.
        /// </summary>
        public static bool RefreshDailyRewards(this IPlayerData playerData, DateTime serverTimeUtc, GameSettings gameSettings)
		{
			var lastTime = gameSettings.GetLastRewardsRefreshTime(serverTimeUtc);
			if (playerData.LastBonusRefreshTime >= lastTime)
				return false;

			playerData.LastBonusRefreshTime = lastTime;
			playerData.PveBonusEarnedToday = 0;
			playerData.PvpBonusEarnedToday = 0;
			playerData.PersistentBonusEarnedToday = 0;
			playerData.DailyWins = 0;
			return true;
		}
	}
}
