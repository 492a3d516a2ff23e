/*
 * Runs the store, code-redemption, crafting, pack, weekly-chest, mission, league, hint and
 * save-reset actions of the client in one of two modes. In stand-alone mode the server's rule
 * classes run against the local player data, their results are fed to the client's own message
 * handlers, and SaveLocal persists what changed. Online, each action first calls
 * RegisterMessageHandler to get a token, then sends a request carrying that token, and the
 * registered delegate turns the reply into the caller's callback. The token must exist before the
 * request is built, which is why registration always comes first.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using static BrisaTec.Util.Json;
using UnityEngine;

namespace BrisaTec.Ccg
{
	public partial class ClientController : GlobalSingleton<ClientController>
	{
		#region Data management
		/// <summary>
		/// Writes the value into both playerData.Premium and the local save, then raises the
		/// Mythril property change with the saved value. Both Verify checks must pass, so outside
		/// stand-alone mode or without a loaded save nothing changes and no listener is told.
		/// </summary>
		private void localUpdateMythril(int value)
		{
			if (XDebug.Verify(IsStandAlone) && XDebug.Verify(LocalPlayerSave != null))
			{
				playerData.Premium = LocalPlayerSave.Premium = value;
				PropertyChangeHandler.Activate(Property.Mythril, LocalPlayerSave.Premium);
			}
		}

		/// <summary>
		/// Same pattern as the mythril update, for emblems: both copies are set, then listeners get
		/// the Emblems change.
		/// </summary>
		public void LocalUpdateEmblems(int value)
		{
			if (XDebug.Verify(IsStandAlone) && XDebug.Verify(LocalPlayerSave != null))
			{
				playerData.Emblems = LocalPlayerSave.Emblems = value;
				PropertyChangeHandler.Activate(Property.Emblems, LocalPlayerSave.Emblems);
			}
		}

		private int localGetGold()
		{
			return localGetCurrency(p => p.Gold);
		}

		private int localGetMythril()
		{
			return localGetCurrency(p => p.Premium);
		}

		private int localGetEssence()
		{
			return localGetCurrency(p => p.Essence);
		}

		/// <summary>
		/// Reloads the local save through loadLocal before reading, so the value reflects the file,
		/// not a stale copy. The selector picks the field; for example localGetGold returns
		/// LocalPlayerSave.Gold. Outside stand-alone mode the Verify fails and the result stays 0.
		/// </summary>
		private int localGetCurrency(Func<PlayerSaveData, int> getCurrency)
		{
			var result = 0;
			if (XDebug.Verify(IsStandAlone))
			{
				loadLocal();
				result = getCurrency(LocalPlayerSave);
			}
			return result;
		}

		/// <summary>
		/// In stand-alone mode, after a 0.1 s delay, the inventory is reloaded and handed to the
		/// logged-in handler as if the server had answered. Online, a request goes out only when
		/// forced or when no inventory is held yet. When the client is neither stand-alone nor
		/// logged in, nothing happens.
		/// </summary>
		public void GetInventory(bool force = false)
		{
			if (IsStandAlone)
			{
				this.DoAfterDelay(0.1f, () =>
				{
					loadLocal();
					handleMessageLoggedIn(new InventoryGetResponse_FeCl(0, PlayerData.Inventory));
				});
			}
			else if (IsLoggedIn)
			{
				if (force || !HasInventory)
				{
					Send(new InventoryGet_ClFe(0));
				}
			}
		}
		#endregion

		#region Store
		public void BuyStoreItem(Currency currency, GUID storeItemGuid, int count, Action<PurchaseResult> callback)
		{
			if (IsStandAlone)
			{
				PurchaseResult result;
				List<NetMessage> messages = null;
				switch (currency)
				{
					case Currency.Gold:
						// Each case runs the server's purchase rules directly on playerData; any
						// extra messages they produce are collected into messages.
						result = SStore.ProcessPurchaseWithGold(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, playerData, storeItemGuid, count, false, StandAloneRewardsController, ref messages);
						break;
					case Currency.Mythril:
						result = SStore.ProcessPurchaseWithMythril(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, playerData, storeItemGuid, count, false, StandAloneRewardsController, ref messages);
						break;
					case Currency.RealMoney:
						// A real-money purchase is always processed with a count of 1, whatever
						// count was passed.
						result = SStore.ProcessPurchaseWithUsd(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, playerData, storeItemGuid, 1, false, StandAloneRewardsController, ref messages);
						break;
					default:
						XDebug.LogError("Invalid currency type");
						result = PurchaseResult.Failed("InternalError", false);
						break;
				}

				// Rewards, currency totals, inventory and extra messages are applied only on
				// success; a failed purchase leaves the save untouched.
				if (result.Resolution == PurchaseResult.ResolutionT.Succeeded)
				{
					if (result.Rewards != null)
					{
						ApplyRewards(result.Rewards, MatchType.None, false);
					}
					// The totals left in playerData after the purchase are passed to the local
					// update methods, so the save and the property listeners match the new
					// balances.
					localUpdateGold(playerData.Gold);
					localUpdateMythril(playerData.Premium);
					MessageHandler.Activate(new InventoryGetResponse_FeCl(0, LocalPlayerSave.Inventory));
					if (messages != null)
					{
						foreach (NetMessage message in messages)
						{
							MessageHandler.Activate(message);
						}
					}
					SaveLocal(false, true);
				}

				if (callback != null)
				{
					// The callback receives the result, success or failure, a quarter second later
					// rather than inside this call.
					this.DoAfterDelay(0.25f, () => callback(result));
				}
				return;
			}

			// Real-money purchases bypass the request below and go to PaymentHandler with the same
			// callback.
			if (currency == Currency.RealMoney)
			{
				PaymentHandler.PurchaseStoreItem(storeItemGuid, callback);
				return;
			}

			// Four reply kinds are mapped: a typed purchase reply passes its own result,
			// SuccessMessage becomes Succeeded, ErrorMessage becomes Failed with its error and
			// true, and anything else becomes Failed("InternalError", false).
			ulong tok = RegisterMessageHandler(this, delegate (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				BuyStoreItemPurchaseResponse_FeCl response = untypedResponse as BuyStoreItemPurchaseResponse_FeCl;
				if (response != null)
				{
					callback?.Invoke(response.Result);
				}
				else if (untypedResponse is SuccessMessage)
				{
					callback?.Invoke(PurchaseResult.Succeeded);
				}
				else if (untypedResponse is ErrorMessage errorMessage)
				{
					callback?.Invoke(PurchaseResult.Failed(errorMessage.Error, true));
				}
				else
				{
					XDebug.Verify(false, "Unhandled response: {0}", untypedResponse);
					callback?.Invoke(PurchaseResult.Failed("InternalError", false));
				}
			});

			NetMessage request = null;
			// Only Mythril and Gold build a request here; any other value leaves request null, and
			// the Verify below stops the send.
			switch (currency)
			{
				case Currency.Mythril:
					request = new BuyStoreItemWithMythril_ClFe(tok, storeItemGuid, count);
					break;
				case Currency.Gold:
					request = new BuyStoreItemWithGold_ClFe(tok, storeItemGuid, count);
					break;
			}
			if (XDebug.Verify(request != null))
			{
				Send(request);
			}
		}

		public void RedeemCode(string code, Action<string, Rewards> callback)
		{
			if (IsStandAlone)
			{
				// Stand-alone redemption never grants anything: on the next frame the code
				// "redeemed" yields the already-redeemed error, every other code yields the
				// invalid error, and the rewards passed are an empty Rewards.
				MonoBehaviourUtil.DoNextFrame(this, () =>
				{
					string error;
					Rewards rewards = new Rewards();
					if (code == "redeemed")
					{
						error = "RedemptionCodeAlreadyRedeemed";
					}
					else
					{
						error = "RedemptionCodeInvalid";
					}
					callback?.Invoke(error, rewards);
				});
				return;
			}

			ulong tok = RegisterMessageHandler(this, delegate (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				RedeemCodeResponseMessage_FeCl response = untypedResponse as RedeemCodeResponseMessage_FeCl;
				string error;
				Rewards rewards = null;
				// A proper reply passes the server's error and rewards through; any other reply
				// gives "InternalError" with null rewards.
				if (response != null)
				{
					error = response.Error;
					rewards = response.Rewards;
				}
				else
				{
					XDebug.LogWarning("Unhandled response {0}", untypedResponse);
					error = "InternalError";
				}
				callback?.Invoke(error, rewards);
			});
			Send(new RedeemCodeMessage_ClFe(tok, code));
		}
		#endregion

		#region Cards
		/// <summary>
		/// Requires a collection, at least one copy of the card, and card data for it. The first
		/// two failures return without calling the callback; only a missing card data entry is
		/// reported through it.
		/// </summary>
		public void UnmakeCard(GUID cardGuid, Action<string> callback)
		{
			if (!XDebug.Verify(Collection != null))
			{
				return;
			}
			if (!XDebug.Verify(Collection.GetCardCount(cardGuid) != 0))
			{
				return;
			}
			if (!XDebug.Verify(CardDatabase.Instance.GetCardData(cardGuid) != null))
			{
				callback?.Invoke(string.Format("Unable to get card data for guid: {0}", cardGuid));
				return;
			}

			ulong tok = RegisterMessageHandler(this, delegate (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				// On success the error becomes null and the removal is recorded for crafting undo
				// as -1. This code leaves the collection counts themselves unchanged.
				UnmakeCard_FeCl response = untypedResponse as UnmakeCard_FeCl;
				string error = "Unhandled message";
				if (response != null)
				{
					error = null;
					CraftingPanel.RecordForUndo(cardGuid, -1);
				}
				else if (untypedResponse is ErrorMessage errorMessage)
				{
					error = errorMessage.Error;
				}
				callback?.Invoke(error);
			});
			Send(new UnmakeCard_ClFe(tok, cardGuid));
		}

		/// <summary>
		/// Adds count copies stamped with the current millisecond time, raises the HasNewCards
		/// flag, copies the collection's new total into CardsInCollection and recomputes
		/// completion. Returns false only when there is no collection.
		/// </summary>
		public bool AddCardToCollection(GUID cardGuid, uint count)
		{
			CardList collection = Collection;
			if (!XDebug.Verify(collection != null))
			{
				return false;
			}
			collection.AddCard(cardGuid, count, XTime.Milliseconds);
			SetPlayerDataFlag(PlayerDataStatusFlags.HasNewCards, true);
			PlayerData.CardsInCollection = (int)collection.Count;
			IPlayerData data = PlayerData;
			data?.UpdateCardCompletion();
			return true;
		}

		/// <summary>
		/// Has no stand-alone branch: a request is always sent.
		/// </summary>
		public void MakeCard(GUID cardGuid, bool useWild, Action<string> callback)
		{
			ulong tok = RegisterMessageHandler(this, delegate (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				MakeCard_FeCl response = untypedResponse as MakeCard_FeCl;
				string error = "Unhandled message";
				// A reply counts as success only when it is a MakeCard reply with Count above 0.
				// An ErrorMessage passes its error, and anything else keeps "Unhandled message".
				if (response != null && response.Count > 0)
				{
					error = null;
					// Undo is recorded only for ordinary crafts, not ones paid with a wild card.
					if (!useWild)
					{
						CraftingPanel.RecordForUndo(cardGuid, 1);
					}
					// When a wild card was spent, its count is set to Remaining, and the
					// collection UI, or failing that the deck editor, redraws it.
					if (response.WildGuid != GUID.Invalid)
					{
						if (XDebug.Verify(Collection != null))
						{
							Collection.SetCardCount(response.WildGuid, response.Remaining, false);
						}
						if (CardCollectionUi.IsInstantiated)
						{
							CardCollectionUi.Instance.UpdateCard(response.WildGuid);
						}
						else if (DeckEditorUi.IsInstantiated)
						{
							DeckEditorUi.Instance.UpdateCard(response.WildGuid);
						}
					}
				}
				else if (untypedResponse is ErrorMessage errorMessage)
				{
					error = errorMessage.Error;
				}
				callback?.Invoke(error);
			});
			Send(new MakeCard_ClFe(tok, cardGuid, useWild));
		}

		public void OpenPack(GUID packType, Action<List<GUID>, string> callback, float debugDelay)
		{
			if (IsStandAlone)
			{
				// the server's side: the pack taken from the inventory, its cards rolled from its loot table
				int index = Inventory.IndexOfTypeGuid(packType);
				// A pack absent from the inventory gives index -1, so no roll happens and cards
				// stays null.
				List<GUID> cards = index < 0 ? null : LootTableDatabase.OpenPack(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, PlayerData, DBID.Generate(DBID.Class.Other), packType, out _);
				// Quantity is decremented only after a successful roll, and the entry is removed
				// once it reaches 0. For example, quantity 1 becomes 0 and the entry is removed,
				// while 3 becomes 2 and the entry stays.
				if (cards != null && --Inventory.Items[index].Quantity <= 0)
				{
					Inventory.Items.RemoveAt(index);
				}
				cards?.ForEach(card => AddCardToCollection(card, 1));
				SaveLocal(false, true);
				// The callback waits for the next frame and gets "ErrorNoPack" exactly when no
				// cards were rolled.
				MonoBehaviourUtil.DoNextFrame(this, () => callback(cards, cards == null ? "ErrorNoPack" : null));
				return;
			}
			ulong tok = RegisterMessageHandler(this, delegate (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				OpenPackResponse_FeCl response = untypedResponse as OpenPackResponse_FeCl;
				if (XDebug.Verify(response != null))
				{
					// Cards are added locally only when a collection is held, but the callback
					// gets the card list either way. A reply with an error or no card list calls
					// back with null cards and the reply's error. A reply of another type leaves
					// the callback uncalled.
					if (XDebug.Verify(response.Error == null) && XDebug.Verify(response.CardGuids != null))
					{
						if (HasCollection)
						{
							foreach (GUID cardGuid in response.CardGuids)
							{
								AddCardToCollection(cardGuid, 1);
							}
						}
						callback(response.CardGuids, null);
						return;
					}
					callback(null, response.Error);
				}
			});
			Send(new OpenPack_ClFe(tok, packType));
		}

		public void OpenWeeklyChest(Action<Rewards, string> callback)
		{
			if (IsStandAlone)
			{
				// Unlike the other stand-alone paths, the callback here runs synchronously within
				// this call.
				WeeklyChestOpenResponse_FeCl result = SStoreWeeklyChest.OpenChest(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, PlayerData);
				ApplyRewards(result.Rewards, MatchType.None, false);
				SaveLocal(false, true);
				callback(result.Rewards, result.Error);
				return;
			}

			ulong tok = RegisterMessageHandler(this, delegate (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				WeeklyChestOpenResponse_FeCl response = untypedResponse as WeeklyChestOpenResponse_FeCl;
				if (response != null)
				{
					// The server's last-open and energy timestamps replace the local ones before
					// the callback runs.
					playerData.WeeklyChestLastOpen = response.LastOpen;
					playerData.WeeklyChestEnergyTimestamp = response.EnergyTimestamp;
					// The emblem cost is charged only when there is no error; with a cost of 10
					// and 25 emblems the balance becomes 15.
					playerData.Emblems -= response.Error == null ? GameSettings.WeeklyChestEmblemCost : 0;
					callback?.Invoke(response.Rewards, response.Error);
					return;
				}
				XDebug.Verify(false, "Unexpected response from server: {0}. Expected {1}", untypedResponse, typeof(WeeklyChestOpenResponse_FeCl));
			});
			Send(new WeeklyChestOpen_ClFe(tok));
		}
		#endregion

		#region Missions
		public void DailyMissionReroll(GUID guid, Action<NetMessage, ResponseTable.CallbackContext> callback)
		{
			// The token is registered before the mode check, so stand-alone replies are built with
			// the same token the callback is registered under.
			ulong tok = RegisterMessageHandler(this, callback);
			if (IsStandAlone)
			{
				SDailyMissionCollection missions = ((IPlayerData)playerData).DailyMissionCollection;
				// A missing mission collection yields a "DailyMissionNotFound" error instead of a
				// reroll. On success the reply carries the serialized mission and the collection's
				// LastReroll.
				XResult<SDailyMission> result = missions != null ? missions.Reroll(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings.GameSettings, playerData, guid) : XResult<SDailyMission>.FromError("DailyMissionNotFound");
				handleStandaloneDailyMissionMessages(new List<NetMessage> { result.Success
					? new DailyMissionRerollResponse_FeCl(tok) { Guid = guid, Mission = result.Result.SerializeForClient(), LastReroll = missions.LastReroll }
					: (NetMessage)new ErrorMessage(tok, result.Error.ErrorMsg) });
				return;
			}
			Send(new DailyMissionReroll_ClFe(tok, guid));
		}

		public void ClaimDailyMissionReward(GUID dailyMissionGuid, MonoBehaviour behaviour, Action<NetMessage, ResponseTable.CallbackContext> callback)
		{
			// Unlike the reroll, this registers the handler on the caller's behaviour rather than
			// on this controller.
			ulong tok = RegisterMessageHandler(behaviour, callback);
			if (IsStandAlone)
			{
				SDailyMissionCollection missions = ((IPlayerData)playerData).DailyMissionCollection;
				var changedTables = PersistenceTableAsFlags.None;
				// TryClaim returns the whole list of reply messages on success; on failure a
				// single ErrorMessage carrying the same token is sent instead.
				XResult<List<NetMessage>> result = missions != null ? missions.TryClaim(tok, dailyMissionGuid, playerData, StandAloneRewardsController, ref changedTables) : XResult<List<NetMessage>>.FromError("DailyMissionNotFound");
				handleStandaloneDailyMissionMessages(result.Success ? result.Result : new List<NetMessage> { new ErrorMessage(tok, result.Error.ErrorMsg) });
				return;
			}
			Send(new DailyMissionClaim_ClFe(tok, dailyMissionGuid));
		}

		/// <summary>
		/// Stand-alone, the daily missions due are given on the local save as the server gives them: the collection made
		/// once they are unlocked, then SDailyMissionCollection's refresh.
		/// </summary>
		public void RefreshStandaloneDailyMissions()
		{
			var messages = new List<NetMessage>();
			// The state collection is created only once, when none exists and the unlock flag is
			// set, and a reset message announces the new empty state.
			if (playerData.DailyMissionStateCollection == null && GetPlayerFlag(PlayerDataStatusFlags.DailyMissionsUnlocked))
			{
				playerData.DailyMissionStateCollection = new SDailyMissionStateCollection();
				messages.Add(new DailyMissionsReset_FeCl { DailyMissionStateCollection = SDailyMissionCollection.SerializeForClient(playerData.DailyMissionStateCollection) });
			}
			SDailyMissionCollection missions = ((IPlayerData)playerData).DailyMissionCollection;
			// The refresh returns null when nothing was added; otherwise the added states and the
			// refresh time go out together. The save below happens even when the message list is
			// empty.
			List<SDailyMissionState> added = missions != null ? missions.RefreshDailyMissions(playerData, MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, out _) : null;
			if (added != null)
			{
				messages.Add(new DailyMissionsAdded_FeCl(added, missions.LastDailyMissionRefresh));
			}
			handleStandaloneDailyMissionMessages(messages);
		}

		// Stand-alone, the answers of the server's rules go to the client's own handlers as the server's messages would;
		// the local save keeps what they changed.
		private void handleStandaloneDailyMissionMessages(List<NetMessage> messages)
		{
			// Messages are handled in list order, then a single save follows all of them.
			messages.ForEach(handleMessageLoggedIn);
			SaveLocal(false, false);
		}

		/// <summary>
		/// Works only in stand-alone mode with a mission collection. Every entry with a matching
		/// Guid is updated, saved, and its progress update is queued for the next frame.
		/// </summary>
		public void HandleStandaloneDailyMissionProgressIncrement(GUID dailyMissionGuid, long incrementAmount)
		{
			if (!XDebug.Verify(IsStandAlone))
			{
				return;
			}
			SDailyMissionStateCollection missions = LocalPlayerSave.DailyMissionCollection;
			if (missions == null)
			{
				return;
			}
			foreach (SDailyMissionState dailyMission in missions.DailyMissions)
			{
				if (dailyMission.Guid != dailyMissionGuid)
				{
					continue;
				}
				DailyMissionData missionData = DailyMissionDatabase.Instance.Get(dailyMissionGuid);
				dailyMission.CurrentValue += incrementAmount;
				// Completion is set once and never cleared. For example, with a threshold of 5, a
				// value of 3 plus an increment of 2 reaches 5 and marks the mission complete.
				if (!dailyMission.IsComplete && dailyMission.CurrentValue >= missionData.Threshold)
				{
					dailyMission.IsComplete = true;
				}
				SaveLocal(false, true);
				MonoBehaviourUtil.DoNextFrame(this, () =>
				{
					handleDailyMissionProgressUpdate(new DailyMissionProgressUpdate_FeCl(dailyMission.Guid, dailyMission.CurrentValue, dailyMission.IsComplete));
				});
			}
		}

		public void ClaimAchievementReward(GUID achievementGuid, MonoBehaviour behaviour, Action<NetMessage, ResponseTable.CallbackContext> callback)
		{
			// The handler is registered in both modes, but the request is sent only online; in
			// stand-alone mode this code triggers no reply.
			ulong tok = RegisterMessageHandler(behaviour, callback);
			if (!IsStandAlone)
			{
				Send(new AchievementRewardClaim_ClFl(tok, achievementGuid));
			}
		}
		#endregion

		public bool GetPlayerFlag(PlayerDataStatusFlags flag)
		{
			return PlayerData.GetFlag(flag);
		}

		/// <summary>
		/// A set HasNewCards flag answers true at once. Otherwise the collection is scanned for any
		/// entry marked new, and with no collection the answer is false.
		/// </summary>
		public bool HasNewCards()
		{
			if (GetPlayerFlag(PlayerDataStatusFlags.HasNewCards))
			{
				return true;
			}
			if (!HasCollection)
			{
				return false;
			}
			foreach (KeyValuePair<GUID, CardList.CardInfo> entry in Collection)
			{
				if (entry.Value.IsNew)
				{
					return true;
				}
			}
			return false;
		}

		#region Local data support
		public static string GameSavePath => FileSystem.PersistentDataPath + "/Save";

		/// <summary>
		/// Ignores both arguments and always reports success.
		/// </summary>
		public static bool StandAloneSaveAdapter(SGame sgame, GameHistory history)
		{
			return true;
		}

		/// <summary>
		/// Empty or missing text gives null; otherwise the record is parsed with versioning
		/// enabled.
		/// </summary>
		public static GameRecord LoadGameState(string filepath)
		{
			var data = FileSystem.ReadAllText(filepath);
			if (data != null && data.Length > 0)
			{
				return GameRecord.Parse(data, OptionFlags.PerformVersioning);
			}
			return null;
		}
		#endregion

		#region League
		public void CacheLeagueData(DBID leagueId, uint sequenceId, LeagueInfo leagueInfo)
		{
			if (!XDebug.Verify(leagueInfo != null))
			{
				return;
			}

			// An existing entry is updated in place without calling ProcessLeagueInfo; only a
			// league id seen for the first time is passed to the social manager.
			if (leagueCache.TryGetValue(leagueId, out LeagueCacheEntry cacheEntry))
			{
				cacheEntry.SequenceId = sequenceId;
				cacheEntry.LeagueInfo = leagueInfo;
				return;
			}

			cacheEntry = new LeagueCacheEntry();
			cacheEntry.SequenceId = sequenceId;
			cacheEntry.LeagueInfo = leagueInfo;
			leagueCache.Add(leagueId, cacheEntry);
			ClientSocialManager.Instance.ProcessLeagueInfo(leagueInfo);
		}

		/// <summary>
		/// An uncached league gives sequence 0.
		/// </summary>
		public uint GetLeagueSequenceId(DBID leagueId)
		{
			LeagueCacheEntry cacheEntry;
			if (leagueCache.TryGetValue(leagueId, out cacheEntry))
			{
				return cacheEntry.SequenceId;
			}
			return 0;
		}

		/// <summary>
		/// An uncached league leaves the entry null, so the result is null.
		/// </summary>
		public LeagueInfo GetLeagueData(DBID leagueId)
		{
			LeagueCacheEntry cacheEntry;
			leagueCache.TryGetValue(leagueId, out cacheEntry);
			return cacheEntry?.LeagueInfo;
		}

		public void HandleJoinLeague(int seasonIndex, DBID leagueId, string leagueName, int rp)
		{
			// CurrentSeason is set even when there is no player data; Ranking is created on first
			// use.
			CurrentSeason = seasonIndex;
			if (XDebug.Verify(HasPlayerData))
			{
				if (PlayerData.Ranking == null)
				{
					PlayerData.Ranking = new Ranking();
				}
				PlayerData.Ranking.JoinLeague(seasonIndex, leagueId, leagueName, rp);
			}
		}
		#endregion

		/// <summary>
		/// Clears the stored hints and any in-game hints, then persists the empty state: saved
		/// locally in stand-alone mode, or sent online as a null hint.
		/// </summary>
		public void ClearHintState()
		{
			if (XDebug.Verify(SHints != null))
			{
				SHints.Clear();
			}
			if (GameController.IsInstantiated)
			{
				GameController.Instance.Hints.Clear();
			}
			if (IsStandAlone)
			{
				SaveLocal(false, true);
			}
			else
			{
				Send(new SetHintMessage(null));
			}
		}

		public void SetHint(Hint hint)
		{
			if (!XDebug.Verify(SHints != null))
			{
				return;
			}
			int value;
			// Persists only when Add reports a change; online the value it produced goes with the
			// hint.
			if (SHints.Add(hint, out value))
			{
				if (IsStandAlone)
				{
					SaveLocal(false, true);
				}
				else
				{
					Send(new SetHintMessage(hint, value));
				}
			}
		}

		public bool RankedModeUnlocked
		{
			get
			{
				bool result = false;
				if (HasPlayerData)
				{
					// With no player data the result is false; otherwise level 4 gives false and
					// level 5 gives true.
					result = PlayerLevel >= 5;
				}
				return result;
			}
		}

		/// <summary>
		/// The brawl, story and puzzle flags are always cleared; gauntlet and arena state are
		/// cleared only when resetGauntlet is set.
		/// </summary>
		private void resetSaveState(bool resetGauntlet = false)
		{
			BrawlGameInProgress = false;
			StoryGameInProgress = false;
			PuzzleGameInProgress = false;
			if (resetGauntlet)
			{
				GauntletInProgress = false;
				// A stand-alone non-mob client keeps its gauntlet object and resets it in place;
				// in every other case the state is dropped to null.
				if (IsStandAlone && !IsMob)
				{
					GauntletState?.Reset("reset save state");
				}
				else
				{
					GauntletState = null;
				}
				ArenaInProgress = false;
				ArenaState = null;
			}
		}

		public void ResetInProgressGames(MonoBehaviour behaviour, Action callback)
		{
			// A true result from loadLocal selects the local path: a full reset including the
			// gauntlet, a save, then an immediate callback.
			if (loadLocal())
			{
				resetSaveState(true);
				SaveLocal(false, true);
				callback?.Invoke();
				return;
			}

			// Online, any reply at all, whatever its type, triggers the callback.
			var tok = RegisterMessageHandler(behaviour, delegate (NetMessage msg, ResponseTable.CallbackContext t)
			{
				callback?.Invoke();
			});
			Send(new ResetSaveStateMessage(tok, MatchType.None));
		}

		public MissionData GetStoryGameInProgress()
		{
			if (!StoryGameInProgress)
			{
				return null;
			}

			GUID missionGuid = GUID.Invalid;
			// In stand-alone mode the saved game's setup must be a Story match whose mission
			// equals InProgressGuid; online InProgressGuid is used as is.
			if (IsStandAlone)
			{
				if (SavedGameState == null)
				{
					return null;
				}
				GameSetup gameSetup = SavedGameState.GameSetup;
				if (!XDebug.Verify(gameSetup != null))
				{
					return null;
				}
				if (!XDebug.Verify(gameSetup.MatchType == MatchType.Story))
				{
					return null;
				}
				if (!XDebug.Verify(gameSetup.MissionGuid == InProgressGuid))
				{
					return null;
				}
				missionGuid = gameSetup.MissionGuid;
			}
			else
			{
				missionGuid = InProgressGuid;
			}
			if (missionGuid == GUID.Invalid)
			{
				return null;
			}
			MissionData mission = WorldDatabase.Instance.GetMission(missionGuid);
			if (!XDebug.Verify(mission != null))
			{
				return null;
			}
			// Hidden missions fail a Verify, while dev-only ones return null quietly.
			if (!XDebug.Verify(!mission.Hide))
			{
				return null;
			}
			if (mission.DevOnly)
			{
				return null;
			}
			return mission;
		}

		public ulong RegisterErrorMessageHandler(bool expectResponse = false, Action<NetMessage, ResponseTable.CallbackContext> optionalHandler = null)
		{
			// ErrorMessage replies are reported through Verify and go no further, so
			// optionalHandler never sees them. Other replies go to optionalHandler when one is
			// given, or are flagged only when expectResponse is set. The returned token is what a
			// request must carry.
			return RegisterMessageHandler(this, delegate (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				var eMessage = untypedResponse.EMessage;
				if (eMessage == EMessage.ErrorMessage)
				{
					ErrorMessage errorMessage = untypedResponse as ErrorMessage;
					string error = errorMessage != null ? errorMessage.Error : "Cast error";
					XDebug.Verify(false, "Error={0}", error);
					return;
				}

				if (optionalHandler != null)
				{
					optionalHandler(untypedResponse, callbackContext);
					return;
				}

				if (expectResponse)
				{
					XDebug.Verify(false, "Unexpected response");
				}
			});
		}

		private void clearData()
		{
			// Only the season info is dropped here.
			seasonInfo = null;
		}

		#region Player profile
		public PlayerProfileData GetPlayerProfileData()
		{
			// Reloads the local save first; returns null when no player data is held.
			loadLocal();
			if (!HasPlayerData)
			{
				return null;
			}

			return playerData.GetProfileData();
		}

		/// <summary>
		/// For the player's own account, a passed profileData is replaced by the local one. A mob
		/// requires profileData to be passed in. Any other player is fetched from the server, which
		/// needs online mode, and the panel opens when the reply arrives with data. That reply
		/// handler is tied to parent.
		/// </summary>
		public void ShowPlayerProfile(PlayerProfileDetailsPanel prefab, MonoBehaviour parent, Transform parentTransform, DBID playerId, EPanel panel, ModalState modalState, bool clearHistory, bool pushed, bool immediate = false, string page = null, float scrollPos = 1.0f, PlayerProfileData profileData = null)
		{
			if (XDebug.Verify(prefab != null && parent != null && parentTransform != null))
			{
				if (!XDebug.Verify(parentTransform != null))
				{
					return;
				}

				bool isMob = playerId.IsMob;
				if (playerId == AccountId)
				{
					profileData = GetPlayerProfileData();
					PlayerProfileDetailsPanel.InstantiateAndShow(prefab, parentTransform, panel, modalState,
						clearHistory, profileData, pushed, immediate, page, scrollPos);
				}
				else if (isMob && XDebug.Verify(profileData != null))
				{
					PlayerProfileDetailsPanel.InstantiateAndShow(prefab, parentTransform, panel, modalState,
						clearHistory, profileData, pushed, immediate, page, scrollPos);
				}
				else if (XDebug.Verify(!ClientController.Instance.IsStandAlone))
				{
					ulong requestTok = RegisterMessageHandler(parent, delegate (NetMessage untypedMessage, ResponseTable.CallbackContext tok)
					{
						GetPlayerProfile_FeCl message = untypedMessage as GetPlayerProfile_FeCl;
						if (XDebug.Verify(message != null && message.Data != null))
						{
							PlayerProfileDetailsPanel.InstantiateAndShow(prefab, parentTransform, panel, modalState,
								clearHistory, message.Data, pushed, immediate, page, scrollPos);
						}
					});
					ClientController.Instance.Send(new GetPlayerProfile_ClFe(requestTok, playerId));
				}
			}
		}
		#endregion
	}
}
