/*
 * Handles the client side of arena and crucible runs, end-of-game rewards, and the checks that
 * flag claimable rewards in the UI. Run requests take one of two paths. In standalone mode they
 * work on the loaded local save and persist it with SaveLocal. When logged in they register a
 * response handler whose id travels with the request, so the server's reply reaches the caller's
 * callback. OnGameEnd computes standalone rewards and feeds them to ApplyRewards, which updates
 * playerData entry by entry and can insert follow-up entries into the same list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;
 
using BrisaTec.Util; using XMath = BrisaTec.Util.XMath;
using ServerSettings = BrisaTec.Ccg.IServerSettings;

namespace BrisaTec.Ccg {
	public partial class ClientController: GlobalSingleton<ClientController> {

		/// <summary>
		/// Reports through onComplete whether a new arena run produced a draft. When not logged in,
		/// the Verify fails and onComplete gets false at once. The gold flag picks the action
		/// argument: true sends 0, false sends 1.
		/// </summary>
		public void StartArena(bool gold, Action<bool> onComplete) {
			bool success = false;

			if (XDebug.Verify(IsLoggedIn)) {
				// Expect positive response
				ulong id = RegisterMessageHandler(this, delegate(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) {
					// Success is judged from playerData.ArenaState and its DraftState, not from
					// the response fields, so both must be set by the time this handler runs.
					if (XDebug.Verify(untypedResponse is GetArenaState_FeCl)) {
						if (XDebug.Verify(playerData.ArenaState != null && playerData.ArenaState.DraftState != null)) {
							ArenaInProgress = true;
							success = true;
						}
					}
					// Reached for any response, so onComplete still fires with false when the type
					// or state check fails.
					doOnComplete(onComplete, success);
				});

				// Request new arena
				Send(new ArenaAction_ClFe(id, ArenaState.EAction.Start, gold ? 0 : 1));
				// Returning here keeps the doOnComplete below from also firing; the result arrives
				// later through the handler.
				return;
			}
			doOnComplete(onComplete, success);
		}

		/// <summary>
		/// Sets the MainMenu2 subscene first, then hands the draft state and both callbacks to
		/// Draft.ShowDraft.
		/// </summary>
		public void LoadDraft(SDraft draftState, string subscene, object sceneval, string title, Action pickAction, Action<Draft> doneAction) {
			this.sceneStack.SetSubscene("MainMenu2", subscene, sceneval);
			Draft.ShowDraft(draftState, title, pickAction, doneAction);
		}

		/// <summary>
		/// Passes the crucible state, and in one case a deck list, to the callback. Standalone
		/// clears and saves an expired local state, then reports a null state with every local
		/// deck. A state that has not expired comes with a null deck list. When connected, the
		/// cached state is reused unless it has expired; in that case the server reply replaces the
		/// cache. If neither mode applies, the callback is never called.
		/// </summary>
		public void GetCrucibleState(Action<CrucibleState, List<STuple<DBID, string>>> callback) {
			if (IsStandAlone) {
				// Standalone: Return our cached version of the crucible state if it hasn't expired
				this.loadLocal();

				List<STuple<DBID, string>> decks = null;
				if (SCrucible.IsExpired(this.LocalPlayerSave.CrucibleState)) {
					this.LocalPlayerSave.CrucibleState = null;
					// Persists the cleared state so that reloading the save does not restore the
					// expired run.
					SaveLocal(false, true);
					// Hack Hack Hack: Use the list of decks to tell the UI we should be in the Viewing state.  This makes the lobby UI much more
					// responsive to loading the most recent crucible state.
					decks = new List<STuple<DBID, string>>();
					// Example: two saved decks give a two-entry list of (Dbid, Name) pairs, sent
					// with a null crucible state.
					foreach (var deck in this.LocalPlayerSave.decks) {
						decks.Add(STuple.Create(deck.Dbid, deck.Name));
					}
				}
				callback(LocalPlayerSave.CrucibleState, decks);
			} else if (IsLoggedIn) {
				// Connected: Request our cached version from the server if it hasn't expired
				if (SCrucible.IsExpired(crucibleState)) {
					// Expect positive response
					var id = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
						if (XDebug.Verify(untypedResponse is CrucibleGetStateResponse_FeCl)) {
							CrucibleGetStateResponse_FeCl response = (CrucibleGetStateResponse_FeCl) untypedResponse;

							// Caching lets later calls take the else branch below until this state
							// expires.
							crucibleState = response.CrucibleState;
							callback(response.CrucibleState, response.Decks);
						}
					});

					// Request new state
					Send(new CrucibleGetState_ClFe(id));
				} else {
					// A null deck list here tells the caller there is only the cached state.
					callback(this.crucibleState, null);
				}
			}
		}

		/// <summary>
		/// Starts a new crucible run with the given deck and reports the new state or an error key.
		/// Standalone builds the run from the local deck and a fresh RNG, then stores and saves it
		/// before calling back. Connected mode forwards the server's state and error. If neither
		/// mode applies, the callback is never called.
		/// </summary>
		public void StartCrucible(DBID deckId, Action<CrucibleState, string> callback) {
			if (IsStandAlone) {
				// Standalone: Restart our local crucible run
				this.loadLocal();

				var deck = LocalPlayerSave.GetDeck(deckId);
				if (XDebug.Verify(deck != null)) {
					// The new run replaces any earlier LocalPlayerSave.CrucibleState outright.
					var sCrucible = new SCrucible(this.CreateRng(), this.crucibleContext, deck);
					var crucibleState = sCrucible.State;
					LocalPlayerSave.CrucibleState = crucibleState;
					SaveLocal(false, true);
					callback(crucibleState, null);
				} else {
					// Failure gives a null state plus a string key rather than an exception.
					callback(null, "Crucible_FailedToFindDeck");
				}
			} else if (IsLoggedIn) {
				// Connected: Request the server
				var id = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
					if (XDebug.Verify(untypedResponse is CrucibleStartResponse_FeCl)) {
						CrucibleStartResponse_FeCl response = (CrucibleStartResponse_FeCl) untypedResponse;
						// Both values are passed on as received, with no check on the error.
						callback(response.CrucibleState, response.Error);
					}
				});

				// Request new state
				Send(new CrucibleStart_ClFe(id, deckId));
			}
		}

		/// <summary>
		/// Starts the match at nodeId of the current run and pushes the Crucible scene before
		/// calling back with a setup or an error. Standalone rebuilds the run from the saved state
		/// and saves it afterwards. Connected mode sends crucibleId and nodeId, and when a setup
		/// comes back it installs the setup and enters InGame.
		/// </summary>
		public void StartCrucibleMatch(DBID crucibleId, int nodeId, Action<GameSetup, string> callback) {
			if (IsStandAlone) {
				// Standalone: Start local crucible match
				this.loadLocal();
				if (XDebug.Verify(LocalPlayerSave != null)) {
					var sCrucible = new SCrucible(this.crucibleContext, LocalPlayerSave.CrucibleState);
					// In standalone the crucibleId argument is not used; the run is always the one
					// held in LocalPlayerSave.
					var startResponse = sCrucible.StartMatch(0ul, nodeId);
					// The save happens whether or not StartMatch returned a setup.
					SaveLocal(false, true);

					if (startResponse.GameSetup != null) {
						// Player slot 0 is given the local save's name.
						startResponse.GameSetup.players[0].name = LocalPlayerSave.name;
					}
					// The scene is pushed even when the setup is null and only an error is
					// reported; the connected branch does the same.
					PushScene("Crucible");
					callback(startResponse.GameSetup, startResponse.Error);
				}
			} else if (IsLoggedIn) {
				// Connected: Request the server to start a crucible match
				var id = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
					if (XDebug.Verify(untypedResponse is CrucibleStartMatchResponse_ClFe)) {
						var response = (CrucibleStartMatchResponse_ClFe) untypedResponse;
						if (response.GameSetup != null) {
							// the node's game is the server's: the client's game, whose moves go to it
							SetGameSetup(response.GameSetup);
							gameState = GameState.InGame;
						}
						PushScene("Crucible");
						callback(response.GameSetup, response.Error);
					}
				});

				// Request new crucible match
				Send(new CrucibleStartMatch_ClFe(id, crucibleId, nodeId));
			}
		}

		/// <summary>
		/// Hands the queued crucible messages to the caller and resets the queue. When messages
		/// exist, the caller keeps the old list and an empty one takes its place, so each message
		/// is returned once. When the queue is empty, that same empty list is returned and kept.
		/// </summary>
		public IEnumerable<NetMessage> GetCrucibleMessages() {
			var msgs = this.crucibleNetMessages;
			if (msgs.Count > 0) {
				this.crucibleNetMessages = new List<NetMessage>();
			}

			return msgs;
		}

		/// <summary>
		/// Function called when client transitions game from live to end
		/// </summary>
		public void OnGameEnd() {
			// Acts only in standalone mode with a GameController present; in every other case the
			// method does nothing.
			if (IsStandAlone && SceneSingleton<GameController>.IsInstantiated) {
				SGame game = SceneSingleton<GameController>.Instance.SGame;

				// Set game result data
				GameResult gameResult = GameResult.Build(game);

				GameSetup gameSetup = GetGameSetup();

				// With no setup, or a game that is no longer live, rewards are skipped, but
				// ReceivedGameResults is still set to true.
				if (gameSetup != null && SceneSingleton<GameController>.Instance.IsLive) {
					// Clears the in-progress flag and the saved resume data for the finished match
					// type. Story, Practice and Brawl share the saved game state and history;
					// Puzzle has its own saved state. Other match types keep their flags.
					switch (gameSetup.MatchType) {
						case MatchType.Story:
							SetPlayerDataFlag(PlayerDataStatusFlags.StoryGameInProgress, false);
							SavedGameState = null;
							SavedGameHistory = null;
							break;
						case MatchType.Practice:
							SetPlayerDataFlag(PlayerDataStatusFlags.PracticeGameInProgress, false);
							SavedGameState = null;
							SavedGameHistory = null;
							break;
						case MatchType.Brawl:
							SetPlayerDataFlag(PlayerDataStatusFlags.BrawlGameInProgress, false);
							SavedGameState = null;
							SavedGameHistory = null;
							break;
						case MatchType.Puzzle:
							SetPlayerDataFlag(PlayerDataStatusFlags.PuzzleGameInProgress, false);
							SavedPuzzleState = null;
							break;
					}

					ServerSettings ss = StandaloneSettingsHandle.Instance.ServerSettings;
					Rewards rewards = BaseGameMode.GetRewards(this.Rng, gameSetup, ss, ServerTimeUtc, gameResult, playerData);

					// Apply the rewards that have been given to our local player (realize that multiplayer clients want to apply all rewards, considering the
					// reward logic is embedded into this function).
					GameResultPlayer localPlayer = gameResult.Players.Find(ps => ps.AccountId == playerData.AccountId);
					// If the local account is missing from the result, Brawl is used as the match
					// type.
					MatchType matchType = localPlayer != null ? localPlayer.MatchType : MatchType.Brawl;
					// fromServer:false makes ApplyRewards clamp currencies and apply experience,
					// Maat, items, emblems and offers to playerData itself.
					this.ApplyRewards(rewards, matchType, fromServer:false);

					// The result is applied after the rewards, and the SaveLocal that follows
					// persists both.
					applyGameResult(gameResult, false);

					SaveLocal(false, true);

					if (SceneSingleton<GameController>.IsInstantiated) {
						SceneSingleton<GameController>.Instance.ReceiveReward(rewards);
						SceneSingleton<GameController>.Instance.ReceivedGameResults = true;
					}
				} else {
					SceneSingleton<GameController>.Instance.ReceivedGameResults = true;
				}
			}
		}

		/// <summary>
		/// The null-conditional call makes this a no-op when nothing is subscribed.
		/// </summary>
		public void OnUpdateRanking() {
			RankingUpdated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds one currency reward to current, capped at maxValue, and fires a property change
		/// when the stored value moves. Entries from the server are left untouched and report true.
		/// Example: current 49,900, cap 50,000, reward 300. The headroom is 100, so the entry is
		/// rewritten to 100, current becomes 50,000, and the method returns true. At the cap the
		/// entry becomes 0 and it returns false.
		/// </summary>
		bool applyReward(Rewards.Reward entry, ref int current, int maxValue, Property property, bool fromServer) {
			if (fromServer) {
				return true;
			}

			int max = maxValue - current;
			// Clamping rewrites the entry itself, so later readers of the reward list see the
			// amount granted, not the amount requested.
			entry.value.iValue = XMath.Clamp(entry.value.iValue, 0, max);

			if (entry.value.iValue <= 0) {
				return false;
			}
			int oldValue = current;
			current = XMath.Clamp(current + entry.value.iValue, 0, maxValue);
			if (oldValue != current) {
				PropertyChangeHandler.Activate(property, current);
			}
			return true;
		}

		/// <summary>
		/// jValue holds the new RP total and iValue the change, so old RP is jValue minus iValue.
		/// Example: 1200 and 50 give old 1150 and new 1200. Local rewards write the new total into
		/// the first ranking node and keep HighestRP as the larger of the stored and new values.
		/// Server rewards skip that write but still get rank-change entries.
		/// </summary>
		bool applyRP(Rewards rewards, int ii, Rewards.Reward entry, bool fromServer) {
			// Fails when there is no ranking for the current season.
			if (!XDebug.Verify(Ranking.HasRanking(Ranking, CurrentSeason))) {
				return false;
			}

			int oldRp = entry.value.jValue - entry.value.iValue;
			int newRp = entry.value.jValue;

			if (!fromServer) {
				Ranking.Data[0] = new Ranking.Node(Ranking.Data[0].Season, Ranking.Data[0].League, newRp, Math.Max(Ranking.Data[0].HighestRP, newRp));

				// Only a gain fires the change event; a loss or zero updates the node silently.
				if (entry.value.iValue > 0) {
					PropertyChangeHandler.Activate(Property.RP, newRp);
				}
			}

			RankTier oldTier = BrisaTec.Ccg.Ranking.GetRankTierFromRP(oldRp);
			int oldLevel = BrisaTec.Ccg.Ranking.GetRankLevelFromRP(oldRp);
			RankTier newTier = BrisaTec.Ccg.Ranking.GetRankTierFromRP(newRp);
			int newLevel = BrisaTec.Ccg.Ranking.GetRankLevelFromRP(newRp);

			// A change of either tier or level inserts a RankUp entry, and that includes a drop.
			if (oldTier != newTier || oldLevel != newLevel) {
				Rewards.Reward rankUpRewardEntry = new Rewards.Reward(Rewards.Type.RankUp);
				rankUpRewardEntry.value.ulValue = (ulong)oldRp;		// Old RP
				rankUpRewardEntry.value.iValue = newRp;				// New RP
				// Inserted directly after this entry, so ApplyRewards' loop reaches it next, where
				// it falls to the default case. ulValue carries the old RP and iValue the new.
				rewards.Insert(ii + 1, rankUpRewardEntry);
			}
			return true;
		}

		/// <summary>
		/// For a cards reward, ulValue is the card GUID, iValue the copies for the collection (1 to
		/// 4), and jValue the copies for the equipped deck. The counts the card should have
		/// beforehand come either from kValue, for server entries, or from the local collection and
		/// equipped deck.
		/// </summary>
		bool applyCardRewards(Rewards.Reward entry, bool fromServer) {
			if (!XDebug.Verify(entry.type == Rewards.Type.Cards)) {
				return false;
			}
			GUID cardguid = new GUID(entry.value.ulValue);
			if (!XDebug.Verify(cardguid != GUID.Invalid && entry.value.iValue > 0)) {
				return false;
			}
			if (!fromServer) {
				// When not from the server, then we know that our playerData has been updated with the card count and decklist counts already.
				// Start with the counts then maybe make sure that everything works out.
				if (!XDebug.Verify(HasCollection && HasDecklist && HasDeck(playerData.DeckList.Equipped))) {
					return false;
				}
			}

			// Check quantity from collection.
			uint collectionCount = fromServer ? (uint)((entry.value.kValue & 0x000000ff) >> 0) : Collection.GetCardCount(cardguid);

			uint addToCollectionCount = (uint)(entry.value.iValue);

			// Deck could be null
			uint deckCount = fromServer ? (uint)((entry.value.kValue & 0x0000ff00) >> 8) : GetDeck(playerData.DeckList.Equipped).GetCardCount(cardguid);

			// Note that we want to add the card to the deck for the equipped deck id.
			uint addToDeck = (uint)entry.value.jValue;

			// Reward limit is 4 copies per quest
			if (!XDebug.Verify(addToCollectionCount <= 4) || addToCollectionCount == 0) {
				return false;
			}

			bool result = true;

			// result is set inside this callback, so the return value reflects AddCardToCollection
			// only if RetrieveCollection calls back before it returns. Otherwise true is returned.
			RetrieveCollection(delegate (CardList cardlist) {
				if (XDebug.Verify(HasCollection)) {
					//Check correctness only if the quantities from the server and player data are the same
					if (playerData.Collection.GetCardCount(cardguid) == collectionCount) {
						result = AddCardToCollection(cardguid, addToCollectionCount);
					}
					// Retrieve card from collection again then retrieve decklist and add card to the deck for deck id
					if (addToDeck > 0) {
						RetrieveDecklist(delegate (DeckList decklist) {
							if (XDebug.Verify(HasDecklist)) {
								RetrieveDeck(playerData.DeckList.Equipped, delegate (bool success) {
									Deck deck = playerData.DeckList.EquippedDeck;
									if (XDebug.Verify(deck != null)) {
										// The same guard applies to the equipped deck, using the
										// deck count captured earlier.
										if (deck.GetCardCount(cardguid) == deckCount) {
											deck.AddCard(cardguid, addToDeck, true);
										}
									}
								});
							}
						});
					}
				}
			});
			return result;
		}

		/// <summary>
		/// Succeeds when the portrait is newly unlocked, or for any local entry even if it is
		/// already owned. A server entry for an owned portrait returns false, and unlike the
		/// cardback and modifier handlers its amount is not zeroed.
		/// </summary>
		bool applyPortraitReward(Rewards.Reward entry, bool fromServer) {
			if (!XDebug.Verify(entry.type == Rewards.Type.Portrait, "applyPortraitReward: not a portrait")) {
				return false;
			}
			GUID guid = new GUID(entry.value.ulValue);
			if ((!XDebug.Verify(guid != GUID.Invalid, $"applyPortraitReward: GUID={guid}"))
				|| entry.value.iValue <= 0) {
				return false;
			}

			// Add is evaluated first in both modes, so a local entry still records the unlock.
			if (playerData.UnlockedPlayerPortraits.Add(guid) || !fromServer) {
				return true;
			}
			return false;
		}

		bool applyCardbackReward(Rewards.Reward entry, bool fromServer) {
			if (!XDebug.Verify(entry.type == Rewards.Type.Cardback)) {
				return false;
			}
			GUID guid = new GUID(entry.value.ulValue);
			if (!XDebug.Verify(guid != GUID.Invalid) || entry.value.iValue <= 0) {
				return false;
			}

			if (playerData.UnlockedCardbacks.Add(guid) || !fromServer) {
				return true;
			}

			// A server duplicate has its amount zeroed, which marks it as not granted in the list.
			entry.value.iValue = 0;
			return false;
		}

		/// <summary>
		/// Works like the cardback handler, except that an invalid GUID fails quietly without a
		/// Verify.
		/// </summary>
		bool applyPlayerModifierReward(Rewards.Reward entry, bool fromServer) {
			if (!XDebug.Verify(entry.type == Rewards.Type.PlayerModifier)) {
				return false;
			}
			GUID guid = new GUID(entry.value.ulValue);
			if ((guid == GUID.Invalid) || entry.value.iValue <= 0) {
				return false;
			}

			if (playerData.PlayerModifiers.Add(guid) || !fromServer) {
				return true;
			}

			entry.value.iValue = 0;
			return false;
		}

		/// <summary>
		/// Applies each reward in list order and returns whether any changed player state. With
		/// fromServer true, the currency clamping, experience, Maat, items, emblems and offers are
		/// skipped, and connected clients forward the list to GameController. Cases that insert
		/// follow-ups at i + 1 add entries the same loop visits next. A null or empty list returns
		/// false and forwards nothing.
		/// </summary>
		public bool ApplyRewards(Rewards rewards, MatchType matchType, bool fromServer = true) {
			if (rewards == null || rewards.Count == 0) {
				return false;
			}

			bool rewardsApplied = false;

			if (XDebug.Verify(playerData != null)) {
				// rewards.Count is read again on every pass, so inserted entries are included.
				for (int i = 0; i < rewards.Count; i++) {
					Rewards.Reward reward = rewards[i];

					switch (reward.type) {
					case Rewards.Type.MissionGuid: {
							GUID missionGuid = new GUID(reward.value.ulValue);
							if (missionGuid == GUID.Invalid) {
								continue;
							}
							if (XDebug.Verify(playerData.Missions != null) && reward.value.iValue != 0) {
								// A mission completes only once; a repeated reward does not count
								// as applied.
								if (!playerData.Missions.IsComplete(missionGuid)) {
									MissionController.Complete(playerData.Missions, missionGuid);
									rewardsApplied = true;
								}
							}
						}
						break;
					case Rewards.Type.PuzzleGuid: {
							GUID puzzleGuid = new GUID(reward.value.ulValue);
							if (puzzleGuid != GUID.Invalid && reward.value.iValue != 0) {
								// Counts as applied even when Complete returns false; only newly
								// completed puzzles are added to PuzzleCompleted.
								if (Puzzle.Complete(playerData, puzzleGuid)) {
									PuzzleCompleted.Add(puzzleGuid);
								}
								rewardsApplied = true;
							}
						}
						break;
					case Rewards.Type.GauntletStage: {
							const string errorContext = "ClientController.ApplyRewards() - null gauntlet state";
							int gauntletStage = reward.value.iValue;
							DBID gauntletGuid = new DBID(reward.value.ulValue);
							// jValue 1 marks the stage as timed and 0 as flawless; any other value
							// sets neither.
							bool timed = reward.value.jValue == 1;
							bool flawless = reward.value.jValue == 0;

							if ((gauntletGuid != DBID.Invalid)) {
								if (XDebug.Verify(playerData.GauntletState != null, errorContext)) {
									playerData.GauntletState.Complete(gauntletStage, gauntletGuid, timed, flawless);
									rewardsApplied = true;
								}
							}
						}
						break;
					case Rewards.Type.GauntletLevel: {
							int gauntletLevel = reward.value.iValue;
							DBID gauntletGuid = new DBID(reward.value.ulValue);
							if ((gauntletGuid != DBID.Invalid)) {
								if (XDebug.Verify(PlayerData.GauntletState != null)) {
									PlayerData.GauntletState.CompleteLevel(gauntletLevel, gauntletGuid);
									rewardsApplied = true;
								}
							}
						}
						break;
					case Rewards.Type.Experience: {
							if (!fromServer) {
								// Overwrites jValue and kValue with the experience and level held
								// before the gain, so the entry records the starting point. iValue
								// is passed by reference and may be changed.
								reward.value.jValue = PlayerData.Experience;
								int oldLevel = reward.value.kValue = PlayerData.Level;
								if (BrisaTec.Util.MTSingleton<WorldDatabase>.Instance.AddXpAndCheckPlayerLevel(ref playerData.Level, ref playerData.Experience, ref reward.value.iValue, rewards, i)) {
									Rewards.Reward levelUpReward = new Rewards.Reward(Rewards.Type.LevelUp);
									levelUpReward.value.ulValue = (ulong)oldLevel;
									levelUpReward.value.iValue = playerData.Level;
									// The LevelUp entry holds the old level in ulValue and the new
									// level in iValue.
									rewards.Insert(i + 1, levelUpReward);
								}
								rewardsApplied = true;
							}
						}
						break;
					case Rewards.Type.Maat: {
							if (!fromServer) {
								if (BrisaTec.Util.MTSingleton<WorldDatabase>.Instance.AddAndCheckMaat(ref playerData.Maat, ref reward.value.iValue)) {
									Rewards.Reward maatUpReward = new Rewards.Reward(Rewards.Type.MaatUp);
									rewards.Insert(i + 1, maatUpReward);
								}
								rewardsApplied = true;
							}
						}
						break;
					case Rewards.Type.Gold: {
						rewardsApplied |= applyReward(reward, ref playerData.Gold, 50000, Property.Gold, fromServer);
						}
						break;
					case Rewards.Type.Essence: {
							rewardsApplied |= applyReward(reward, ref playerData.Essence, 100000, Property.Essence, fromServer);
						}
						break;
					case Rewards.Type.Premium: {
							rewardsApplied |= applyReward(reward, ref playerData.Premium, 100000, Property.Mythril, fromServer);
						}
						break;
					case Rewards.Type.Emblem: {
							if (!fromServer) {
								int maxEmblems = 5; // This is hard coded in the loginbar prefab.
								// The cap of five comes from the constant above.
								rewardsApplied |= applyReward(reward, ref playerData.Emblems, maxEmblems, Property.Emblems, fromServer);
							}
						}
						break;
					case Rewards.Type.RP: {
							rewardsApplied |= applyRP(rewards, i, reward, fromServer);
						}
						break;
					case Rewards.Type.Cards: {
							rewardsApplied |= applyCardRewards(reward, fromServer);
						}
						break;
					case Rewards.Type.Item: {
							if (!fromServer) {
								playerData.Inventory.Add(new Item(new GUID(reward.value.ulValue), reward.value.iValue));
								rewardsApplied = true;
							}
						}
						break;
					case Rewards.Type.DailyMissionsUnlocked: {
							// Applied in both modes, unlike most local-only cases.
							PlayerData.SetFlag(PlayerDataStatusFlags.DailyMissionsUnlocked, true);
							rewardsApplied = true;
						}
						break;
					case Rewards.Type.Portrait:
						rewardsApplied |= applyPortraitReward(reward, fromServer);
						break;
					case Rewards.Type.Cardback:
						rewardsApplied |= applyCardbackReward(reward, fromServer);
						break;
					case Rewards.Type.PlayerModifier:
						rewardsApplied |= applyPlayerModifierReward(reward, fromServer);
						break;
					case Rewards.Type.LimitedStoreOffer: {
						// This case never sets rewardsApplied.
						if (!fromServer) {
							if (this.PlayerData.StoreSkuToLimitedOfferData == null) {
								this.PlayerData.StoreSkuToLimitedOfferData = new Dictionary<GUID, DateTime>();
							}
							// Stamped with the device's UTC clock rather than ServerTimeUtc, and
							// it overwrites any earlier stamp for the same SKU.
							this.PlayerData.StoreSkuToLimitedOfferData[new GUID(reward.value.ulValue)] = DateTime.UtcNow;
						}
						break;
					}
					default:
						// unknown reward type
						break;
					}
				}
			}

			// The Verify is reached only for connected clients that have a GameController, so
			// local rewards in that state trip it and are not forwarded.
			if (!IsStandAlone && SceneSingleton<GameController>.IsInstantiated && XDebug.Verify(fromServer)) {
				SceneSingleton<GameController>.Instance.ReceiveReward(rewards);
			}

			return rewardsApplied;
		}

		/// <summary>
		/// Returns true as soon as any daily or breadcrumb mission found in DailyMissionDatabase is
		/// complete; missions with unknown GUIDs are ignored.
		/// </summary>
		public bool HasDailyMissionsToCollect() {
			if (ClientController.Instance.HasDailyMissionCollection) {
				foreach (var mission in ClientController.Instance.DailyMissionCollection.DailyAndBreadcrumbMissions) {
					BrisaTec.Ccg.DailyMissionData missionData;
					if (DailyMissionDatabase.Instance.ByGuid.TryGetValue(mission.Guid, out missionData)) {
						if (mission.IsComplete) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks levels 1 through the player level, capped at the maximum, and returns true when
		/// any level with rewards is unclaimed. A null claimed set counts as all unclaimed.
		/// Example: at level 3, if level 2 has rewards and its bit is not set, the result is true.
		/// </summary>
		public bool HasLevelUpRewardsToCollect() {
			var level = XMath.Min(this.PlayerLevel, WorldDatabase.Instance.MaxPlayerLevel);
			var claimedRewards = this.PlayerData.ClaimedLevelRewards;
			for (int i = 1; i <= level; ++i) {
				var levelData = WorldDatabase.Instance.GetPlayerLevelData(i);
				if (levelData != null && levelData.Rewards != null && levelData.Rewards.Count > 0) {
					if (claimedRewards == null || !claimedRewards.Get(i)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same walk as the level check, over Maat indices and the claimed Maat set.
		/// </summary>
		public bool HasMaatRewardsToCollect() {
			var level = XMath.Min(this.MaatIndex, WorldDatabase.Instance.MaxMaatIndex);
			var claimedRewards = this.PlayerData.ClaimedMaatRewards;
			for (int i = 1; i <= level; ++i) {
				var levelData = WorldDatabase.Instance.GetPlayerMaatData(i);
				if (levelData != null && levelData.Rewards != null && levelData.Rewards.Count > 0) {
					if (claimedRewards == null || !claimedRewards.Get(i)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when any known mission with a valid GUID exists, whether or not it is complete.
		/// </summary>
		public bool HasDailyMissionsInProgress() {
			if (ClientController.Instance.HasDailyMissionCollection) {
				foreach (var mission in ClientController.Instance.DailyMissionCollection.DailyAndBreadcrumbMissions) {
					BrisaTec.Ccg.DailyMissionData missionData;
					if (DailyMissionDatabase.Instance.ByGuid.TryGetValue(mission.Guid, out missionData)) {
						if (mission.Guid != GUID.Invalid) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Cues when something can be collected, or when missions exist whose checksum differs from
		/// the one last viewed.
		/// </summary>
		public bool CueDailyMissions {
			get {
				return HasDailyMissionsToCollect() || 
						(HasDailyMissionsInProgress() && (CurrentDailyMissionsChecksum != LastViewedDailyMissions));
			}
		}

		/// <summary>
		/// Zero stands in for the checksum when there is no collection.
		/// </summary>
		public uint CurrentDailyMissionsChecksum {
			get {
				if (HasDailyMissionCollection) {
					return DailyMissionCollection.Checksum();
				} else {
					return 0;
				}
			}
		}

		/// <summary>
		/// Updates client-specific data on gold use over to standalone and checking whether player has enough gold to finalize the transaction with.
		/// </summary>
		/// <returns><c>true</c>, if spend gold was localed, <c>false</c> otherwise.</returns>
		/// <param name="price">Price.</param>
		public bool LocalSpendGold(int price) {
			// On any failed check nothing changes. Example: 100 gold and a price of 30 leave 70 in
			// both playerData and the save.
			if (!XDebug.Verify(IsStandAlone) || !XDebug.Verify(LocalPlayerSave != null) || !XDebug.Verify(price >= 0) || !XDebug.Verify(LocalPlayerSave.Gold >= price)) {
				return false;
			}
			playerData.Gold = LocalPlayerSave.Gold = LocalPlayerSave.Gold - price;
			PropertyChangeHandler.Activate(Property.Gold, LocalPlayerSave.Gold);
			return true;
		}

		void localUpdateGold(int value) {
			if (XDebug.Verify(IsStandAlone) && XDebug.Verify(LocalPlayerSave != null)) {
				playerData.Gold = LocalPlayerSave.Gold = value;
				PropertyChangeHandler.Activate(Property.Gold, LocalPlayerSave.Gold);
			}
		}

		/// <summary>
		/// The first ranking node of each copy is set only if that copy has one, but the change
		/// event fires either way.
		/// </summary>
		void localSetRp(int value) {
			if (XDebug.Verify(IsStandAlone) && XDebug.Verify(LocalPlayerSave != null)) {
				if (playerData.Ranking.Data.Count > 0) {
					playerData.Ranking.Data[0].RP = value;
				}
				if (LocalPlayerSave.Ranking.Data.Count > 0) {
					LocalPlayerSave.Ranking.Data[0].RP = value;
				}
				PropertyChangeHandler.Activate(Property.RP, value);
			}
		}

		void localSetMmr(int value) {
			if (XDebug.Verify(IsStandAlone) && XDebug.Verify(LocalPlayerSave != null)) {
				playerData.Ranking.MMR = value;
				LocalPlayerSave.Ranking.MMR = value;
				PropertyChangeHandler.Activate(Property.MMR, value);
			}
		}


		/// <summary>
		/// Updates local player data locally and sends to server when connected
		/// </summary>
		public void LocalUpdateEssence(int value) {
			// Nothing is sent here. The save is updated only in standalone mode, and the event
			// fires even when playerData is null.
			if (XDebug.Verify(playerData != null)) {
				playerData.Essence = value;
			}
			if (IsStandAlone) {
				if (XDebug.Verify(LocalPlayerSave != null)) {
					LocalPlayerSave.Essence = value;
				}
			}
			PropertyChangeHandler.Activate(Property.Essence, value);
		}
	}	
}
