/*
 * Builds match participants and works out the rewards a player earns when a match ends. One group
 * of static helpers sets up players: it validates and fills in a human player's defaults, picks a
 * brawl opponent by level and weight, and turns mob data plus a deck into an AI player setup.
 * GetRewards sends each match type to its own rewards code, and many of those paths build on
 * GetStandardRewards. GetStandardRewards multiplies a game-type scaler by a game-length scaler,
 * then runs the enabled reward steps in a fixed order against one shared IRng and one Rewards
 * object. The gold and daily-win steps change the IPlayerData they are given, while the preview
 * and estimate methods compute the same figures without changing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
public class BaseGameMode
	{
		/// <summary>
		/// Only Versus, TwoHG, Ranked and Arena count as multiplayer; every other match type
		/// returns false.
		/// </summary>
		public static bool IsMultiplayerMatchType(MatchType matchType)
		{
			return matchType == MatchType.Versus || matchType == MatchType.TwoHG || matchType == MatchType.Ranked || matchType == MatchType.Arena;
		}

		/// <summary>
		/// Returns null when the mob has no save data, and also when none of its decks is non-null
		/// and non-empty.
		/// </summary>
		protected static Deck selectMobDeck(IRng rng, MobData mob)
		{
			PlayerSaveData playerSaveData = PlayerSaveData.LoadMob(mob);
			bool noSaveData = !XDebug.Verify(playerSaveData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 121);
			Deck result;
			if (noSaveData)
			{
				result = null;
			}
			else
			{
				Deck chosenDeck = null;
				int candidateCount = 0;
				// The first usable deck is always taken. Each later usable deck replaces the
				// current choice when GenerateInt, given the number of usable decks seen before
				// it, returns 0. Null and empty decks are skipped and are not counted.
				foreach (Deck candidate in playerSaveData.decks)
				{
					bool hasCards = candidate != null && candidate.Count != 0U;
					if (hasCards)
					{
						bool takeCandidate = chosenDeck == null || rng.GenerateInt(candidateCount) == 0;
						if (takeCandidate)
						{
							chosenDeck = candidate;
						}
						candidateCount++;
					}
				}
				result = chosenDeck;
			}
			return result;
		}

		/// <summary>
		/// Every entry is weighted by its BrawlWeight. An entry is eligible only when that weight
		/// is positive and playerLevel lies within BrawlMin..BrawlMax inclusive; for example, level
		/// 5 qualifies for a range of 5..5 but not for 6..10.
		/// </summary>
		public static MobSelector.MobEntry PickMob(IRng rng, int playerLevel)
		{
			Picker<MobSelector.MobEntry> picker = new Picker<MobSelector.MobEntry>((MobSelector.MobEntry entry) => entry.MobData.BrawlWeight);
			foreach (MobSelector.MobEntry mobEntry in MobSelector.Entries)
			{
				bool eligible = mobEntry.MobData.BrawlWeight > 0 && playerLevel >= mobEntry.MobData.BrawlMin && playerLevel <= mobEntry.MobData.BrawlMax;
				if (eligible)
				{
					picker.Add(mobEntry);
				}
			}
			MobSelector.MobEntry pickedEntry = picker.Pick(rng);
			// A pick is rejected, and null returned, when the pick itself, its MobData or its Deck
			// is missing.
			return !XDebug.Verify(pickedEntry != null && pickedEntry.MobData != null && pickedEntry.Deck != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 156) ? null : pickedEntry;
		}

		/// <summary>
		/// Only player.id is used from the player; it becomes the controller of the mob setup.
		/// </summary>
		protected static PlayerSetup getRandomMob(IRng rng, PlayerSetup player, int index, int level, string locale)
		{
			bool noPlayer = !XDebug.Verify(player != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 166);
			PlayerSetup result;
			if (noPlayer)
			{
				result = null;
			}
			else
			{
				// The level is clamped to 1..MaxPlayerLevel before filtering, so 0 is treated as 1
				// and an overlarge level as the maximum.
				MobSelector.MobEntry mobEntry = PickMob(rng, XMath.Clamp<int>(level, 1, MTSingleton<WorldDatabase>.Instance.MaxPlayerLevel));
				bool noMob = mobEntry == null;
				if (noMob)
				{
					result = null;
				}
				else
				{
					string name = Localization.Get(locale, mobEntry.MobData.NameKey);
					// A random mob is always built at Hard difficulty, so the Easy modifiers in
					// GetMobPlayerSetup never apply on this path.
					result = BaseGameMode.GetMobPlayerSetup(player.id, index, GameDifficulty.Hard, mobEntry.MobData, mobEntry.Deck, name);
				}
			}
			return result;
		}

		/// <summary>
		/// Applies human-player defaults in place and returns true on success. Every check runs
		/// before any field is written, so a player that fails validation is left unchanged.
		/// </summary>
		protected static bool initializePlayer(GameSettings gameSettings, PlayerSetup player)
		{
			bool noPlayer = !XDebug.Verify(player != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 182);
			bool result;
			if (noPlayer)
			{
				result = false;
			}
			else
			{
				bool invalidIdentity = !XDebug.Verify(player.id != DBID.Invalid && player.name != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 186);
				if (invalidIdentity)
				{
					result = false;
				}
				else
				{
					// The player's current level must have an entry in the world database's level
					// data.
					bool noLevelData = !XDebug.Verify(MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(player.Level) != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 191);
					if (noLevelData)
					{
						result = false;
					}
					else
					{
						bool noDeck = !XDebug.Verify(player.deck != null && player.deck.Count > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 195);
						if (noDeck)
						{
							result = false;
						}
						else
						{
							// A human controls their own seat, so controller is set to the
							// player's own id and the mob guid is cleared.
							player.controller = player.id;
							player.mobGuid = GUID.Invalid;
							player.isAi = false;
							player.handsize = 7;
							player.HandCountMax = 9;
							player.TurnTime = 75;
							// Health comes from the game settings when they are supplied. Without
							// settings it falls back to 15 for TwoHG and 20 for every other match
							// type.
							bool isTwoHeaded = player.MatchType == MatchType.TwoHG;
							if (isTwoHeaded)
							{
								player.health = ((gameSettings != null) ? gameSettings.DefaultPlayerHealth2v2 : 15);
							}
							else
							{
								player.health = ((gameSettings != null) ? gameSettings.DefaultPlayerHealth : 20);
							}
							player.initiative = 0;
							player.AIData = null;
							result = true;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a new AI PlayerSetup and returns null if an argument is missing or the generated
		/// id is not a mob id.
		/// </summary>
		public static PlayerSetup GetMobPlayerSetup(DBID controllerId, int index, GameDifficulty difficulty, MobData mobData, Deck mobDeck, string name)
		{
			bool invalidArguments = !XDebug.Verify(controllerId != DBID.Invalid && mobData != null && mobDeck != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 224);
			PlayerSetup result;
			if (invalidArguments)
			{
				result = null;
			}
			else
			{
				PlayerSetup playerSetup = new PlayerSetup();
				// The seat index is offset by one when generating the id, so index 0 generates
				// with 1; the IsMob check that follows rejects ids outside the mob range.
				playerSetup.id = DBID.Generate(DBID.Class.Player, index + 1);
				bool notMobId = !XDebug.Verify(playerSetup.id.IsMob, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 230);
				if (notMobId)
				{
					result = null;
				}
				else
				{
					playerSetup.controller = controllerId;
					playerSetup.name = name;
					playerSetup.portrait = mobData.portrait;
					playerSetup.mobGuid = mobData.guid;
					playerSetup.isAi = true;
					playerSetup.Level = mobData.Level;
					// A StartingHandSize of 0 in the mob data means the default of 7.
					playerSetup.handsize = ((mobData.StartingHandSize != 0) ? mobData.StartingHandSize : 7);
					playerSetup.TurnTime = 0;
					playerSetup.HandCountMax = 9;
					playerSetup.health = mobData.HitPoints;
					playerSetup.initiative = mobData.Initiative;
					bool hasStartingCards = mobData.StartingInPlayCards != null;
					if (hasStartingCards)
					{
						// The array is cloned, so later changes to the setup's starting cards do
						// not reach the shared mob data array. Clone copies only the array; the
						// elements stay the same values.
						playerSetup.StartingInPlayCards = (GUID[])mobData.StartingInPlayCards.Clone();
					}
					bool isEasy = difficulty == GameDifficulty.Easy;
					if (isEasy)
					{
						// Easy modifiers are added to the base values and then clamped: hand size
						// to 0..16, health to 1..10000 and initiative to -100..100. For example, a
						// hand of 7 with a modifier of -2 becomes 5, and health 5 with a modifier
						// of -10 becomes 1.
						playerSetup.handsize = XMath.Clamp<int>(playerSetup.handsize + mobData.StartingHandSizeModifierEasy, 0, 16);
						playerSetup.health = XMath.Clamp<int>(playerSetup.health + mobData.HitPointModifierEasy, 1, 10000);
						playerSetup.initiative = XMath.Clamp<int>(playerSetup.initiative + mobData.InitiativeModifierEasy, -100, 100);
					}
					playerSetup.ConfigureDeck(mobDeck);
					// aiType is assigned before Initialize is called, so initialization sees the
					// mob's AI type.
					playerSetup.AIData = new AIData();
					playerSetup.AIData.aiType = mobData.aiType;
					playerSetup.AIData.Initialize();
					result = playerSetup;
				}
			}
			return result;
		}

		/// <summary>
		/// Dispatches end-of-match reward calculation by the match type of the player whose id
		/// equals playerData.AccountId. It returns null for a missing setup, a missing player, Demo
		/// matches and unhandled types.
		/// </summary>
		public static Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, DateTime serverTimeUtc, GameResult gameResult, IPlayerData playerData)
		{
			bool noSetup = gameSetup == null;
			Rewards result;
			if (noSetup)
			{
				result = null;
			}
			else
			{
				// Daily reward state is refreshed against server time before any mode reads it, so
				// every mode works from current daily counters.
				playerData.RefreshDailyRewards(serverTimeUtc, serverSettings.GameSettings);
				PlayerSetup playerSetup = gameSetup.players.Find((PlayerSetup ps) => ps.id == playerData.AccountId);
				bool noPlayer = playerSetup == null;
				if (noPlayer)
				{
					result = null;
				}
				else
				{
					MatchType matchType = playerSetup.MatchType;
					// This split relies on the enum's declared order. Practice is pulled out of
					// the first branch so that it reaches the else branch, where it has its own
					// case.
					if (matchType <= MatchType.Story && matchType != MatchType.Practice)
					{
						if (matchType == MatchType.Demo)
						{
							return null;
						}
						if (matchType == MatchType.Story)
						{
							return MissionController.GetRewards(rng, gameSetup, gameResult, playerData);
						}
					}
					else
					{
						if (matchType == MatchType.Practice)
						{
							return Practice.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
						}
						if (matchType == MatchType.Brawl)
						{
							return Brawl.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
						}
						if (matchType != MatchType.Gauntlet)
						{
							if (matchType == MatchType.Arena)
							{
								// Arena and Gauntlet rewards come from per-player state objects,
								// so a missing state fails the check and yields null instead of a
								// reward.
								bool noArenaState = !XDebug.Verify(playerData.ArenaState != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 298);
								if (noArenaState)
								{
									return null;
								}
								return playerData.ArenaState.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
							}
							else
							{
								if (matchType == MatchType.Versus)
								{
									return Versus.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
								}
								if (matchType == MatchType.Ranked)
								{
									return Ranked.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
								}
								if (matchType == MatchType.TwoHG)
								{
									return TwoHG.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
								}
								if (matchType == MatchType.Puzzle)
								{
									return Puzzle.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
								}
								if (matchType == MatchType.Trials)
								{
									return Trials.GetRewards(rng, gameSetup, serverSettings, playerData, gameResult);
								}
							}
						}
						else
						{
							bool noGauntletState = !XDebug.Verify(playerData.GauntletState != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 292);
							if (noGauntletState)
							{
								return null;
							}
							return playerData.GauntletState.GetRewards(rng, gameSetup, serverSettings, gameResult, playerData);
						}
					}
					// Any match type that no branch returned for ends here: the failed check
					// reports it, and the method returns null.
					XDebug.Verify<MatchType>(false, "NYI {0}", gameSetup.MatchType, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 314);
					result = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the good-game bonus for the player-versus-player modes, scaled by game length.
		/// Non-PvP modes return 0, and so does a missing settings object.
		/// </summary>
		public static int GetGoodGameReward(ILog log, GameSettings gameSettings, MatchType matchType, int turns)
		{
			int reward = 0;
			bool noSettings = !log.Verify(gameSettings != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 324);
			int result;
			if (noSettings)
			{
				result = 0;
			}
			else
			{
				switch (matchType)
				{
					case MatchType.Demo:
					case MatchType.Practice:
					case MatchType.Story:
					case MatchType.Brawl:
					case MatchType.Gauntlet:
					case MatchType.Puzzle:
					case MatchType.Trials:
						return 0;
					case MatchType.Versus:
						reward = gameSettings.VsPlayerCasualMaat;
						break;
					case MatchType.Ranked:
						reward = gameSettings.VsPlayerRankedMaat;
						break;
					case MatchType.TwoHG:
						reward = gameSettings.VsPlayer2v2Maat;
						break;
					case MatchType.Arena:
						reward = gameSettings.VsPlayerArenaMaat;
						break;
					default:
						log.LogWarning("Unhandled game mode in GetGoodGameReward()", default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 351);
						return 0;
				}
				// The scaler is computed as a loss against a human, so games shorter than
				// RewardsScalerMinTurnsLoss earn 0. Longer games earn between RewardsScalerMinLoss
				// and the full amount of the mode's setting.
				float lengthScaler = BaseGameMode.ComputeGameLengthScaler(false, true, turns);
				// The scaled value is truncated by the int cast and floored at 0; for example, a
				// setting of 10 with a scaler of 0.75 gives 7.
				result = XMath.Max<int>(0, (int)((float)reward * lengthScaler));
			}
			return result;
		}

		/// <summary>
		/// Fills the reward preview outputs for a match type, using each mode's own preview. Match
		/// types without a preview fall through to a failed check, and every output is set to zero
		/// or false.
		/// </summary>
		public static void GetRewardsPreview(IServerSettings serverSettings, MatchType matchType, IPlayerData playerData, bool humanOpponent, out int Coin, out bool BonusCoin, out int Xp, out int EmblemChance, out int SingleCardReward)
		{
			switch (matchType)
			{
				case MatchType.Demo:
				case MatchType.Trials:
					break;
				case MatchType.Story:
				case MatchType.Gauntlet:
				case MatchType.Puzzle:
					break;
				case MatchType.Brawl:
					Brawl.GetRewardsPreview(serverSettings, playerData, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
					return;
				case MatchType.Practice:
					Practice.GetRewardsPreview(serverSettings, playerData, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
					return;
				default:
					if (matchType != MatchType.TwoHG)
					{
						if (matchType != MatchType.Arena)
						{
							if (matchType == MatchType.Versus)
							{
								Versus.GetRewardsPreview(serverSettings, playerData, humanOpponent, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
								return;
							}
							if (matchType == MatchType.Ranked)
							{
								// Ranked calls the Versus preview with the same arguments.
								Versus.GetRewardsPreview(serverSettings, playerData, humanOpponent, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
								return;
							}
						}
					}
					else
					{
						TwoHG.GetRewardsPreview(serverSettings, playerData, humanOpponent, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
						return;
					}
					break;
			}
			XDebug.Verify<MatchType>(false, "NYI {0}", matchType, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 388);
			Coin = 0;
			BonusCoin = false;
			Xp = 0;
			EmblemChance = 0;
			SingleCardReward = 0;
		}

		/// <summary>
		/// Computes the rewards a win would give, without changing playerData, because the gold
		/// call passes false for updating bonus state.
		/// </summary>
		protected static void GetStandardRewardsPreview(IServerSettings serverSettings, IPlayerData playerData, float rewardScaler, bool humanOpponent, out int Coin, out bool BonusCoin, out int Xp, out int EmblemChance, out int SingleCardReward)
		{
			GameSettings gameSettings = serverSettings.GameSettings;
			// Coin is always computed as a win, so the preview shows win gold, and BonusCoin
			// reports whether bonus pools would add to the base amount.
			Coin = BaseGameMode.computeTrickleGoldReward(serverSettings.GameSettings, playerData, humanOpponent, true, rewardScaler, false, out BonusCoin);
			// Xp is truncated by the cast and floored at 0. RewardExperience rounds instead, so
			// the two figures can differ by one for fractional results.
			Xp = XMath.Max<int>(0, (int)((humanOpponent ? ((float)gameSettings.VsPlayerExperience) : ((float)gameSettings.VsAiExperience)) * rewardScaler));
			double emblemProbability = (double)(humanOpponent ? gameSettings.VsPlayerEmblemProbability : gameSettings.VsAiEmblemProbability);
			emblemProbability *= (double)rewardScaler;
			// EmblemChance is a percentage; for example, a probability of 0.25 scaled by 0.8 gives
			// 0.2, which becomes 20 before XMath.Round.
			EmblemChance = (int)XMath.Round((float)(100.0 * emblemProbability), 1f);
			// -1 means no single-card reward is shown. The loop body below runs at most once, and
			// every break leaves the value set so far.
			SingleCardReward = -1;
			for (;;)
			{
				// Once the daily win limit is reached, the output is the limit itself instead of a
				// win index.
				bool dailyWinsExhausted = playerData.DailyWins >= serverSettings.GameSettings.DailyWinRewards;
				if (dailyWinsExhausted)
				{
					SingleCardReward = serverSettings.GameSettings.DailyWinRewards;
					return;
				}
				// A card is previewed only when the scaled daily-win probability is at least 0.99,
				// so the preview shows only a near-certain drop.
				bool notCertain = !XDebug.Verify((humanOpponent ? gameSettings.VsPlayerDailyWinProbability : gameSettings.VsAiDailyWinProbability) * rewardScaler >= 0.99, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 435);
				if (notCertain)
				{
					break;
				}
				// The table must have an entry at the current DailyWins index. RewardDailyWin
				// clamps to the last entry, but this preview requires the exact index to exist.
				bool noDailyTable = !XDebug.Verify(MTSingleton<LootTableDatabase>.Instance.DailyRewardsTable != null && MTSingleton<LootTableDatabase>.Instance.DailyRewardsTable.Count > playerData.DailyWins, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 439);
				if (noDailyTable)
				{
					break;
				}
				LootTable lootTable = MTSingleton<LootTableDatabase>.Instance.Get(MTSingleton<LootTableDatabase>.Instance.DailyRewardsTable[playerData.DailyWins]);
				bool noLootTable = !XDebug.Verify(lootTable != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 446);
				if (noLootTable)
				{
					break;
				}
				List<Item> results = new List<Item>();
				// Generation uses the client controller's Rng, not one passed in by the caller.
				bool generationFailed = !XDebug.Verify(lootTable.GenerateItems(results, serverSettings, playerData, GlobalSingleton<ClientController>.Instance.Rng, null) == LootTableResult.Success, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 452);
				if (generationFailed)
				{
					break;
				}
				bool noItem = !XDebug.Verify(results.Count > 0 && results[0].ItemTypeGuid != GUID.Invalid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 456);
				if (noItem)
				{
					break;
				}
				// The first generated item must resolve to card data, or no card is previewed.
				bool noCard = !XDebug.Verify(MTSingleton<CardDatabase>.Instance.GetCardData(results[0].ItemTypeGuid, "") != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 461);
				if (noCard)
				{
					break;
				}
				// On success the output is the daily win index the card belongs to.
				SingleCardReward = playerData.DailyWins;
				break;
			}
		}

		/// <summary>
		/// Builds the standard reward set for one player. The flags choose which reward steps run.
		/// Returns null on missing arguments or a missing player result, and an empty Rewards when
		/// the combined scaler is zero.
		/// </summary>
		public static Rewards GetStandardRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult, string source, float gameTypeScaler, bool rewardTrickleGold, bool rewardExperience, bool rewardDailyWins, bool rewardEmblems, bool rewardUnownedRelic, bool rewardPortrait, bool rewardCardback)
		{
			bool invalidArguments = !XDebug.Verify(rng != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 476) || !XDebug.Verify(gameResult != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 477) || !XDebug.Verify(playerData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 478);
			Rewards result;
			if (invalidArguments)
			{
				result = null;
			}
			else
			{
				// The player is found in the result by playerData.AccountId, so playerData must
				// belong to a participant in this game.
				GameResultPlayer playerResult = gameResult.GetPlayerResult(playerData.AccountId);
				bool noPlayerResult = !XDebug.Verify(playerResult != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 483);
				if (noPlayerResult)
				{
					result = null;
				}
				else
				{
					bool beatDeveloper = false;
					// A winner who is not a developer earns the developer cardback if any losing
					// player has the Developer flag.
					bool nonDeveloperWinner = playerResult.IsWinner && (playerResult.Flags & PlayerSetupFlags.Developer) == 0;
					if (nonDeveloperWinner)
					{
						foreach (GameResultPlayer gameResultPlayer in gameResult.Players)
						{
							bool developerLost = gameResultPlayer.IsLoser && (gameResultPlayer.Flags & PlayerSetupFlags.Developer) != 0;
							if (developerLost)
							{
								beatDeveloper = true;
							}
						}
					}
					Rewards rewards = new Rewards();
					float rewardScaler = gameTypeScaler;
					// The game-type scaler is multiplied by the length scaler; for example, 0.5
					// times 0.8 gives 0.4. A loss against AI always has a length scaler of 0, so
					// it gets no rewards here.
					rewardScaler *= BaseGameMode.ComputeGameLengthScaler(playerResult.IsWinner, playerResult.HadHumanOpponent, gameResult.Turns);
					bool noReward = rewardScaler == 0f;
					if (noReward)
					{
						result = rewards;
					}
					else
					{
						// Enumerable.First throws on an empty sequence, so gameSetup.players must
						// hold at least one player.
						DBID firstMatchGroupId = gameSetup.players.First<PlayerSetup>()?.MatchGroupId ?? DBID.Invalid;
						// The game counts as a challenge game when the first player's MatchGroupId
						// is valid and every player shares it; a challenge game's scaler is
						// multiplied by RewardsScalerChallengeGame.
						bool isChallengeGame = firstMatchGroupId != DBID.Invalid && gameSetup.players.All((PlayerSetup p) => p.MatchGroupId == firstMatchGroupId);
						if (isChallengeGame)
						{
							rewardScaler *= Globals.RewardsScalerChallengeGame;
						}
						// Each step uses the same rng and Rewards object, so the order of the
						// steps decides which random draws each one receives. Gold updates
						// playerData bonus state, and the daily-win step increments DailyWins.
						if (rewardTrickleGold)
						{
							BaseGameMode.RewardTrickleGold(serverSettings, playerData, playerResult, rewardScaler, rewards);
						}
						if (rewardExperience)
						{
							BaseGameMode.RewardExperience(serverSettings, playerResult, rewardScaler, rewards);
						}
						if (rewardDailyWins)
						{
							BaseGameMode.RewardDailyWin(rng, serverSettings, playerData, playerResult, rewardScaler, rewards, source);
						}
						if (rewardEmblems)
						{
							BaseGameMode.RewardEmblem(rng, serverSettings, playerResult, rewardScaler, rewards);
						}
						if (rewardUnownedRelic)
						{
							BaseGameMode.RewardUnownedRelic(rng, serverSettings, playerData, playerResult, rewardScaler, rewards);
						}
						if (rewardPortrait)
						{
							BaseGameMode.RewardPortrait(rng, gameSetup, serverSettings, playerData, gameResult, playerResult, rewardScaler, rewards);
						}
						if (rewardCardback)
						{
							BaseGameMode.RewardCardback(rng, gameSetup, serverSettings, playerData, gameResult, playerResult, rewardScaler, rewards);
						}
						if (beatDeveloper)
						{
							// The developer cardback is added only if the world database defines
							// one; it is added regardless of the scaled reward steps.
							GUID rhinoDevCardback = MTSingleton<WorldDatabase>.Instance.GetCardbacks().RhinoDevCardback;
							bool hasDevCardback = rhinoDevCardback != GUID.Invalid;
							if (hasDevCardback)
							{
								rewards.AddCardback(rhinoDevCardback);
							}
						}
						result = rewards;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a reward multiplier in 0..1 from the outcome and the game length. Against AI the
		/// multiplier is simply 1 for a win and 0 for a loss.
		/// </summary>
		public static float ComputeGameLengthScaler(bool isWinner, bool hadHumanOpponent, int gameTurns)
		{
			float result;
			if (!hadHumanOpponent)
			{
				result = (float)(isWinner ? 1 : 0);
			}
			else
			{
				int minTurns = isWinner ? Globals.RewardsScalerMinTurnsWin : Globals.RewardsScalerMinTurnsLoss;
				// Only losses are cut to zero for being short. A short win is still rewarded,
				// because its value is clamped to 0 and it receives the minimum scale.
				bool tooShort = !isWinner && gameTurns < minTurns;
				if (tooShort)
				{
					result = 0f;
				}
				else
				{
					int maxTurns = isWinner ? Globals.RewardsScalerMaxTurnsWin : Globals.RewardsScalerMaxTurnsLoss;
					float minScale = isWinner ? Globals.RewardsScalerMinWin : Globals.RewardsScalerMinLoss;
					// The turns are mapped linearly from minTurns..maxTurns onto minScale..1. For
					// example, with bounds of 4 and 10 and a minimum of 0.5, a 7-turn game gives
					// (7-4)/6 = 0.5, so the result is 0.5 + 0.5*0.5 = 0.75.
					float value = (float)(gameTurns - minTurns) / (float)(maxTurns - minTurns);
					value = Math.Min(Math.Max(value, 0f), 1f);
					result = Math.Min(Math.Max(minScale + value * (1f - minScale), 0f), 1f);
				}
			}
			return result;
		}

		/// <summary>
		/// Winners only. A single roll of GenerateDouble against the scaled probability decides
		/// whether one emblem is added; for example, 0.3 scaled by 0.5 needs a roll below 0.15.
		/// </summary>
		protected static void RewardEmblem(IRng rng, IServerSettings serverSettings, GameResultPlayer playerResult, float rewardScaler, Rewards rewards)
		{
			if (playerResult.IsWinner)
			{
				GameSettings gameSettings = serverSettings.GameSettings;
				double probability = (double)(playerResult.HadHumanOpponent ? gameSettings.VsPlayerEmblemProbability : gameSettings.VsAiEmblemProbability);
				probability *= (double)rewardScaler;
				bool won = rng.GenerateDouble() < probability;
				if (won)
				{
					rewards.AddEmblems(1);
				}
			}
		}

		/// <summary>
		/// Winners only. A successful roll adds the items produced by the random unowned relic loot
		/// table.
		/// </summary>
		protected static void RewardUnownedRelic(IRng rng, IServerSettings serverSettings, IPlayerData playerData, GameResultPlayer playerResult, float rewardScaler, Rewards rewards)
		{
			if (playerResult.IsWinner)
			{
				double probability = (double)(playerResult.HadHumanOpponent ? serverSettings.GameSettings.VsPlayerRelicProbability : serverSettings.GameSettings.VsAiRelicProbability);
				probability *= (double)rewardScaler;
				bool won = rng.GenerateDouble() < probability;
				if (won)
				{
					BaseGameMode.AddRewardsFromLootTable(serverSettings, playerData, rng, rewards, MTSingleton<LootTableDatabase>.Instance.RandomUnownedRelicTable);
				}
			}
		}

		/// <summary>
		/// Returns the gold for one result and reports through gotBonusGold whether the total
		/// exceeded the scaled base gold. Losses against AI and non-positive scalers earn nothing.
		/// </summary>
		protected static int computeTrickleGoldReward(GameSettings gameSettings, IPlayerData playerData, bool hadHumanOpponent, bool isWinner, float rewardScaler, bool updatePlayerDataBonusState, out bool gotBonusGold)
		{
			gotBonusGold = false;
			bool noReward = (!isWinner && !hadHumanOpponent) || rewardScaler <= 0f;
			int result;
			if (noReward)
			{
				result = 0;
			}
			else
			{
				int winGold = hadHumanOpponent ? gameSettings.VsPlayerWinGold : gameSettings.VsAiWinGold;
				int lossGold = hadHumanOpponent ? gameSettings.VsPlayerLossGold : 0;
				int baseGold = isWinner ? winGold : lossGold;
				// Math.Round uses banker's rounding here, so 25 gold scaled by 0.5 gives 12, not
				// 13.
				baseGold = (int)Math.Round((double)((float)baseGold * rewardScaler));
				// Losses against AI have a bonus of 0, but that case has already returned 0 above.
				int winBonusGold = hadHumanOpponent ? gameSettings.VsPlayerWinBonusGold : gameSettings.VsAiWinBonusGold;
				int lossBonusGold = hadHumanOpponent ? gameSettings.VsPlayerLossBonusGold : 0;
				int bonusGold = isWinner ? winBonusGold : lossBonusGold;
				bonusGold = (int)Math.Round((double)((float)bonusGold * rewardScaler));
				// The base and bonus gold are combined and then limited by what the bonus pools
				// allow, with the base amount always guaranteed.
				int totalGold = BaseGameMode.ExtractTrickleGoldFromBonusPools(gameSettings, playerData, hadHumanOpponent, baseGold, bonusGold, updatePlayerDataBonusState);
				gotBonusGold = (totalGold > baseGold);
				result = totalGold;
			}
			return result;
		}

		/// <summary>
		/// Draws base plus bonus gold from the daily PvP pool (human opponent only), then the daily
		/// PvE pool, then the persistent bonus, and tops up to baseGold if the pools fall short.
		/// Player data is written back only when updatePlayerDataBonusState is true.
		/// </summary>
		public static int ExtractTrickleGoldFromBonusPools(GameSettings gameSettings, IPlayerData playerData, bool hadHumanOpponent, int baseGold, int bonusGold, bool updatePlayerDataBonusState)
		{
			DateTime lastBonusRefreshTime = playerData.LastBonusRefreshTime;
			int pveEarned = playerData.PveBonusEarnedToday;
			int pvpEarned = playerData.PvpBonusEarnedToday;
			int persistentEarned = playerData.PersistentBonusEarnedToday;
			int persistentBonus = playerData.PersistentBonus;
			int available = bonusGold + baseGold;
			int awarded = 0;
			if (hadHumanOpponent)
			{
				int pvpRemaining = Math.Max(gameSettings.PvpBonusPerDay - pvpEarned, 0);
				// Each pool's remaining allowance is floored at 0, so counters already above their
				// daily cap give nothing rather than a negative amount.
				int pvpTaken = Math.Min(available - awarded, pvpRemaining);
				pvpEarned += pvpTaken;
				awarded += pvpTaken;
			}
			int pveRemaining = Math.Max(gameSettings.PveBonusPerDay - pveEarned, 0);
			int pveTaken = Math.Min(available - awarded, pveRemaining);
			pveEarned += pveTaken;
			awarded += pveTaken;
			int persistentRemaining = Math.Max(persistentBonus, 0);
			int persistentTaken = Math.Min(available - awarded, persistentRemaining);
			persistentEarned += persistentTaken;
			persistentBonus = XMath.Max<int>(persistentBonus - persistentTaken, 0);
			awarded += persistentTaken;
			// For example, with base 10, bonus 5, 2 left in the PvP pool, 0 in the PvE pool and a
			// persistent bonus of 3, the pools give 5 and the shortfall of 5 is added, so 10 is
			// awarded. The PvP earned counter then rises by 7, past its daily cap.
			bool belowBase = awarded < baseGold;
			if (belowBase)
			{
				int shortfall = baseGold - awarded;
				if (hadHumanOpponent)
				{
					// The shortfall is charged to the matching earned-today counter, so the
					// counters reflect all the gold paid, not just what came from the pools.
					pvpEarned += shortfall;
				}
				else
				{
					pveEarned += shortfall;
				}
				awarded += shortfall;
			}
			if (updatePlayerDataBonusState)
			{
				// LastBonusRefreshTime is written back with the value read at the start,
				// unchanged.
				playerData.LastBonusRefreshTime = lastBonusRefreshTime;
				playerData.PveBonusEarnedToday = pveEarned;
				playerData.PvpBonusEarnedToday = pvpEarned;
				playerData.PersistentBonusEarnedToday = persistentEarned;
				playerData.PersistentBonus = persistentBonus;
			}
			return awarded;
		}

		/// <summary>
		/// Estimate entry point that never changes player bonus state.
		/// </summary>
		public static int EstimateTrickleGoldReward(GameSettings gameSettings, IPlayerData playerData, bool hadHumanOpponent, bool isWinner, float gameTypeScaler, out bool gotBonusCoin)
		{
			return BaseGameMode.computeTrickleGoldReward(gameSettings, playerData, hadHumanOpponent, isWinner, gameTypeScaler, false, out gotBonusCoin);
		}

		/// <summary>
		/// Applies gold to the rewards and commits the bonus-pool usage to playerData. gotBonusGold
		/// is not used here.
		/// </summary>
		protected static void RewardTrickleGold(IServerSettings serverSettings, IPlayerData playerData, GameResultPlayer playerResult, float rewardScaler, Rewards rewards)
		{
			bool gotBonusGold;
			int gold = BaseGameMode.computeTrickleGoldReward(serverSettings.GameSettings, playerData, playerResult.HadHumanOpponent, playerResult.IsWinner, rewardScaler, true, out gotBonusGold);
			bool hasGold = gold > 0;
			if (hasGold)
			{
				rewards.AddGold(gold);
			}
		}

		/// <summary>
		/// Generates items from one loot table into the rewards. Returns false if player data, the
		/// table guid or the table is missing, or if generation fails; otherwise returns what
		/// AddLootTableResults reports.
		/// </summary>
		protected static bool AddRewardsFromLootTable(IServerSettings serverSettings, IPlayerData playerData, IRng rng, Rewards rewards, GUID lootTableGuid)
		{
			bool noPlayerData = !XDebug.Verify(playerData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 738);
			bool result;
			if (noPlayerData)
			{
				result = false;
			}
			else
			{
				bool invalidTableGuid = !XDebug.Verify(lootTableGuid != GUID.Invalid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 742);
				if (invalidTableGuid)
				{
					result = false;
				}
				else
				{
					LootTable lootTable = MTSingleton<LootTableDatabase>.Instance.Get(lootTableGuid);
					bool noLootTable = !XDebug.Verify(lootTable != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 747);
					if (noLootTable)
					{
						result = false;
					}
					else
					{
						List<Item> list = new List<Item>();
						bool generationFailed = !XDebug.Verify(lootTable.GenerateItems(list, serverSettings, playerData, rng, null) == LootTableResult.Success, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 753);
						if (generationFailed)
						{
							result = false;
						}
						else
						{
							result = rewards.AddLootTableResults(list, true);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Winners only. Against humans a roll on the random portrait table can grant portraits;
		/// against AI a roll can grant the AI opponent's own portrait.
		/// </summary>
		protected static void RewardPortrait(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult, GameResultPlayer playerResult, float rewardScaler, Rewards rewards)
		{
			if (playerResult.IsWinner)
			{
				// The set removes duplicate guids before they are checked and added.
				HashSet<GUID> portraits = new HashSet<GUID>();
				bool hadHumanOpponent = playerResult.HadHumanOpponent;
				if (hadHumanOpponent)
				{
					double probability = serverSettings.GameSettings.VsPlayerPortraitProbability * (double)rewardScaler;
					bool won = rng.GenerateDouble() < probability;
					if (won)
					{
						LootTable lootTable = MTSingleton<LootTableDatabase>.Instance.Get(MTSingleton<LootTableDatabase>.Instance.RandomPortraitTable);
						bool hasLootTable = XDebug.Verify(lootTable != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 777);
						if (hasLootTable)
						{
							List<Item> list = new List<Item>();
							bool generated = XDebug.Verify(lootTable.GenerateItems(list, serverSettings, playerData, rng, new HashSet<GUID>()) == LootTableResult.Success, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 782);
							if (generated)
							{
								foreach (Item item in list)
								{
									portraits.Add(item.ItemTypeGuid);
								}
							}
						}
					}
				}
				else
				{
					double aiProbability = serverSettings.GameSettings.VsAiPortraitProbability * (double)rewardScaler;
					double roll = rng.GenerateDouble();
					XDebug.Log<double>("vs ai portrait proc: {0}", roll, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 797);
					bool won = roll < aiProbability;
					if (won)
					{
						// The first AI player found whose id differs from the account is taken; if
						// none exists, nothing is granted.
						PlayerSetup aiOpponent = null;
						foreach (PlayerSetup candidate in gameSetup.players)
						{
							bool isAiOpponent = candidate.id != playerResult.AccountId && candidate.isAi;
							if (isAiOpponent)
							{
								aiOpponent = candidate;
								break;
							}
						}
						bool hasAiOpponent = aiOpponent != null;
						if (hasAiOpponent)
						{
							portraits.Add(aiOpponent.portrait);
						}
					}
				}
				foreach (GUID key in portraits)
				{
					PlayerPortraitData playerPortrait = MTSingleton<WorldDatabase>.Instance.GetPlayerPortrait(key);
					// A portrait is granted only if it is known to the world database, not hidden
					// and not already unlocked by the player.
					bool grantable = playerPortrait != null && !playerPortrait.Hidden && !playerData.UnlockedPlayerPortraits.Contains(key);
					if (grantable)
					{
						rewards.AddPortrait(key);
					}
				}
			}
		}

		/// <summary>
		/// Winners only. Against humans the scaled cardback probability applies; against AI, only
		/// Ranked matches can grant a cardback.
		/// </summary>
		protected static void RewardCardback(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult, GameResultPlayer playerResult, float rewardScaler, Rewards rewards)
		{
			if (playerResult.IsWinner)
			{
				double probability = 0.0;
				bool hadHumanOpponent = playerResult.HadHumanOpponent;
				if (hadHumanOpponent)
				{
					probability = serverSettings.GameSettings.VsPlayerCardbackProbability * (double)rewardScaler;
				}
				else
				{
					bool isRanked = playerResult.MatchType == MatchType.Ranked;
					if (isRanked)
					{
						probability = serverSettings.GameSettings.VsAiCardbackProbability * (double)rewardScaler;
					}
				}
				// With a probability of 0 no random number is drawn, so rng use and the results of
				// later steps stay unchanged in that case.
				bool won = probability > 0.0 && rng.GenerateDouble() < probability;
				if (won)
				{
					LootTable lootTable = MTSingleton<LootTableDatabase>.Instance.Get(MTSingleton<LootTableDatabase>.Instance.RandomCardbackTable);
					bool hasLootTable = XDebug.Verify(lootTable != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 855);
					if (hasLootTable)
					{
						List<Item> list = new List<Item>();
						bool generated = XDebug.Verify(lootTable.GenerateItems(list, serverSettings, playerData, rng, new HashSet<GUID>()) == LootTableResult.Success, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 859);
						if (generated)
						{
							foreach (Item item in list)
							{
								// Every item the cardback table produces is added as a cardback.
								rewards.AddCardback(item.ItemTypeGuid);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Winners only. Experience is scaled and rounded; for example, 30 scaled by 0.75 gives
		/// 22.5, which rounds to 22.
		/// </summary>
		protected static void RewardExperience(IServerSettings serverSettings, GameResultPlayer playerResult, float rewardScaler, Rewards rewards)
		{
			if (playerResult.IsWinner)
			{
				GameSettings gameSettings = serverSettings.GameSettings;
				int experience = playerResult.HadHumanOpponent ? gameSettings.VsPlayerExperience : gameSettings.VsAiExperience;
				experience = (int)Math.Round((double)((float)experience * rewardScaler));
				bool hasExperience = experience > 0;
				if (hasExperience)
				{
					rewards.AddExperience(experience);
				}
			}
		}

		/// <summary>
		/// Winners only. Grants one daily reward chest per successful roll until DailyWins reaches
		/// DailyWinRewards, incrementing DailyWins only when the loot was actually added.
		/// </summary>
		protected static void RewardDailyWin(IRng rng, IServerSettings serverSettings, IPlayerData playerData, GameResultPlayer playerResult, float rewardScaler, Rewards rewards, string source)
		{
			if (playerResult.IsWinner)
			{
				GameSettings gameSettings = serverSettings.GameSettings;
				double probability = (double)(playerResult.HadHumanOpponent ? gameSettings.VsPlayerDailyWinProbability : gameSettings.VsAiDailyWinProbability);
				probability *= (double)rewardScaler;
				bool dailyWinsExhausted = playerData.DailyWins >= serverSettings.GameSettings.DailyWinRewards;
				// When the daily limit is reached, no roll is made, so the rng is not advanced.
				if (!dailyWinsExhausted)
				{
					bool missed = rng.GenerateDouble() >= probability;
					if (!missed)
					{
						bool noDailyTable = !XDebug.Verify(MTSingleton<LootTableDatabase>.Instance.DailyRewardsTable != null && MTSingleton<LootTableDatabase>.Instance.DailyRewardsTable.Count > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 909);
						if (!noDailyTable)
						{
							// The index is clamped to the last table entry; for example, with 3
							// entries and DailyWins 5, entry 2 is used.
							int tableIndex = Math.Min(MTSingleton<LootTableDatabase>.Instance.DailyRewardsTable.Count - 1, playerData.DailyWins);
							bool added = BaseGameMode.AddRewardsFromLootTable(serverSettings, playerData, rng, rewards, MTSingleton<LootTableDatabase>.Instance.DailyRewardsTable[tableIndex]);
							if (added)
							{
								int dailyWins = playerData.DailyWins + 1;
								// The incremented count is stored and then used as the reward
								// number in the log and metrics event, so the first daily win is
								// reported as 1.
								playerData.DailyWins = dailyWins;
								XDebug.Log<string, DBID, int>("Player={0}; AccountId={1}; Received daily reward. DailyReward#={2};", playerData.Name, playerData.AccountId, dailyWins, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\BaseGameMode.s.cs", 922);
								SMetrics.Instance.BeginWrite<SMetricsDailyWinReward>(new SMetricsDailyWinReward(playerData.AccountId, dailyWins, source));
							}
						}
					}
				}
			}
		}
    }
}
