/*
 * Handles frontend-to-client messages for multiplayer games and keeps the local player's data in
 * step with either the server or a stand-alone local save. Game action messages that arrive before
 * the combat scene's GameController has started are buffered in pregameActionQueue.
 * FlushPregameActionQueue replays them in arrival order once the game has started, and each later
 * action flushes the queue before it runs. A game error can trigger a full combat-scene reload,
 * and GameSyncCounter stops repeated errors from reloading again. Player-data setters follow one
 * pattern: in stand-alone mode they write both playerData and LocalPlayerSave and save, and online
 * they update playerData and send a message, with request methods registering a response handler
 * whose id travels in the outgoing message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace BrisaTec.Ccg
{
public partial class ClientController : GlobalSingleton<ClientController>
{
	/// <summary>
	/// The queue label comes from the first known panel that is both instantiated and active,
	/// checked in the order Ranked, Arena, Casual1v1, Casual2v2. For example, if the ranked panel
	/// is active the label is "Ranked" whatever else is open, and if none is active it stays
	/// "MultiPlayer".
	/// </summary>
	void startMultiplayerGame(GameSetup gameSetup)
	{
		// Determine the type of multiplayer game being played from the current Panel
		string queueType = "MultiPlayer";

		if (XBandPanel<RankedPanel>.IsInstantiated && XBandPanel<RankedPanel>.Instance.IsActive())
		{
			queueType = "Ranked";
		}
		else if (XBandPanel<ArenaPanel>.IsInstantiated && XBandPanel<ArenaPanel>.Instance.IsActive())
		{
			queueType = "Arena";
		}
		else if (XBandPanel<Casual1v1Panel>.IsInstantiated && XBandPanel<Casual1v1Panel>.Instance.IsActive())
		{
			queueType = "Casual1v1";
		}
		else if (XBandPanel<Casual2v2Panel>.IsInstantiated && XBandPanel<Casual2v2Panel>.Instance.IsActive())
		{
			queueType = "Casual2v2";
		}

		// Any actions still buffered from an earlier game are discarded before the new combat
		// scene loads, so they cannot be replayed into it.
		pregameActionQueue = null;

		loadCombatScene(gameSetup, queueType, null, getPlayerIndex(gameSetup, AccountId));
	}

	// start the fight, combat multiplayer screen
	bool handleStartMultiplayerGameMessage(StartMultiplayerGame_FeCl message)
	{
		// A message for another account returns false, while a null GameSetup is only logged by
		// Verify and still returns true.
		if (!XDebug.Verify(AccountId == message.AccountId)) { return false; }

		var gameSetup = message.GameSetup;
		if (XDebug.Verify(gameSetup != null))
		{
			startMultiplayerGame(gameSetup);
		}

		return true;
	}

	bool handleMatchQueueActivityUpdateMessage(MatchQueueActivityUpdate_FeCl message)
	{
		// Listeners are notified after the flags are stored; the null-conditional call skips the
		// notification when nobody is subscribed.
		MatchQueueActivityFlags = message.MatchQueueActivityFlags;
		OnMatchQueueActvityFlagsChanged?.Invoke();
		return true;
	}

	bool handleDisconnectMessage(DisconnectMessage_FeCl message)
	{
		// Disconnect and reconnect notices are only checked against the game state here; they
		// succeed only while in a game.
		if(!XDebug.VerifyWarn(gameState == GameState.InGame)) { return false; }

		return true;
	}

	bool handleReconnectOtherMessage(ReconnectOtherMessage_FeCl message)
	{
		if(!XDebug.Verify(gameState == GameState.InGame)) { return false; }

		return true;
	}

	bool handleGameActionMessage(GameActionMessage_FeCl message)
	{
		// Actions for another game, or arriving outside a game, are rejected and never buffered.
		if (gameState != GameState.InGame || message.GameId != GameId)
		{
			return false;
		}

		// Until the GameController exists and reports the game started, actions are queued rather
		// than performed, and the queue is created lazily on the first buffered action.
		if (!SceneSingleton<GameController>.IsInstantiated || !SceneSingleton<GameController>.Instance.IsGameStarted)
		{
			if (pregameActionQueue == null)
			{
				pregameActionQueue = new Queue<GameActionMessage_FeCl>();
			}
			pregameActionQueue.Enqueue(message);
		}
		else
		{
			// Flushing first applies older buffered actions before this newer one, which keeps
			// actions in the order they arrived.
			FlushPregameActionQueue();

			return handleGameActionMessageEx(message);
		}

		return true;
	}

	public void FlushPregameActionQueue()
	{
		// If called before the game has started, Verify fails and the queue is left intact for a
		// later call.
		if (XDebug.Verify(SceneSingleton<GameController>.IsInstantiated && SceneSingleton<GameController>.Instance.IsGameStarted))
		{
			if (pregameActionQueue != null)
			{
				while (pregameActionQueue.Count > 0)
				{
					var gameMessage = pregameActionQueue.Dequeue();

					handleGameActionMessageEx(gameMessage);
				}

				// Nulling the queue means the next buffered action, if any, starts a fresh queue.
				pregameActionQueue = null;
			} 
		}
	}

	bool handleGameActionMessageEx(GameActionMessage_FeCl message)
	{
		// A player index that resolves to no player is logged and rejected.
		var player = GameController.GetPlayer(message.Player);
		if(!XDebug.Verify(player != null)) {
			return false;
		}

		var actionInfo = message.Action;
		// Remote players' actions are always applied, and the local player's own actions only when
		// TrueClientServer is set.
		if (this.TrueClientServer || !player.IsLocal)
		{
			// perform action in game model
			if (SceneSingleton<GameController>.Instance.IsLive && XDebug.Verify(GamePerformer.Instance != null))
			{
				// Live games perform the action with its checksums, and non-live games only record
				// it into history at the message's index.
				XDebug.Log("Perform. Index: {0}", message.Index);
				// The action model is revealed only when the player is both local and the front
				// player.
				var revealActionModel = (player.IsLocal) && (player.IsFrontPlayer);
				GamePerformer.Instance.Perform(player, actionInfo, false, revealActionModel, message.PreChecksum, message.PostChecksum, false, 0);
			}
			// add history
			else if (XDebug.Verify(GameRecorder.IsInstantiated))
			{
				XDebug.Log("AddHistory. Index: {0}", message.Index);
				GameRecorder.Instance.AddHistory(message.Index, player.AccountId, actionInfo, message.PreChecksum, message.PostChecksum);
			}
		}

		return true;
	}

	bool handleGameErrorMessage(GameErrorMessage_FeCl message)
	{
		if(!XDebug.Verify(gameState == GameState.InGame)) { return false; }

		if(!XDebug.Verify(GameId == message.GameId)) { return false; }

		if (!XDebug.Verify(GamePerformer.Instance != null)) { return false; }

		// Error handling is limited to live games; replays stop here with false.
		if (!XDebug.Verify(this.ReplayType == ReplayType.Live)) { return false; }

		// the perform has already failed, we can use the token
		GamePerformer.Instance.GameError(message.Token, message.Error, message.Index, message.Player, message.Action, message.PreChecksum, message.PostChecksum, message.GameRecord);

		// attempt game resync if we are in an active live game
		var gameRecord = message.GameRecord;
		if (gameRecord != null)
		{
			// The resync runs only when the message's counter equals the client's, and the client
			// increments straight away. For example, with both at 3 the reload starts and the
			// client moves to 4, so a second error still carrying 3 is ignored.
			if (message.GameSyncCounter == GameSyncCounter)
			{
				XDebug.Log("Resync game. messagecounter:{0} clientcounter:{1}", message.GameSyncCounter, GameSyncCounter);
				GameSyncCounter++;
				// The blackout modal covers the screen for the scene fade-out time, then the
				// combat scene is rebuilt from the record's state and history. The sync-error
				// instruction is shown one frame later, for 6 seconds, and only if a
				// GameController exists by then.
				ModalStates.Instance.Set(ModalState.WinLoseBlackout);
				MonoBehaviourUtil.DoAfterDelay(this, GameDatabase.UiData.SceneFadeOutTime, delegate
				{
					ClientController.Instance.ReloadCombatScene(ReplayType.Live, gameRecord.GameState, gameRecord.History, ClientController.Instance.AccountId);
					MonoBehaviourUtil.DoNextFrame(ClientController.Instance, delegate
					{
						// display the game error for a longer duration
						if (SceneSingleton<GameController>.IsInstantiated)
						{
							SceneSingleton<GameController>.Instance.DisplayInstruction(Localization.Get("GameSyncError"), 6.0f);
						}
					});
				});
			}
			else
			{
				XDebug.Log("Resync game ignored. messagecounter:{0} clientcounter:{1}", message.GameSyncCounter, GameSyncCounter);
			}
		}

		return true;
	}

	bool handleGameEventMessage(GameEventMessage message)
	{
		if(!XDebug.Verify(gameState == GameState.InGame)) { return false; }

		if(!XDebug.Verify(GameId == message.GameId)) { return false; }

		if(!XDebug.Verify(GamePerformer.Instance != null)) { return false; }

		GamePerformer.Instance.Perform(message.GameEvent, false);

		return true;
	}

	void applyGameResult(GameResult gameResult, bool fromServer)
	{
		// Results with no entry for this account change nothing.
		var playerResult = gameResult.GetPlayerResult(AccountId);
		if (playerResult == null) return;

		var deck = DeckList.Get(playerResult.DeckId);
		if (deck != null)
		{
			deck.ApplyGameResult(playerResult);
		}

		if (playerResult.IsWinner)
		{
			PlayerData.PlayStats.RecordWin(playerResult.MatchType);
		}
		else if (gameResult.MatchType == MatchType.Brawl) // Only record loss in Brawl
		{
			PlayerData.PlayStats.RecordBrawlLoss();
		}

		if (playerResult.MatchType == MatchType.Ranked)
		{
			var ranking = PlayerData.Ranking;
			// Ranked counts change only when a ranking exists for the current season, and always
			// on the first entry of ranking.Data. A player who is neither winner nor loser counts
			// as a tie.
			if (Ranking.HasRanking(ranking, CurrentSeason))
			{
				if (playerResult.IsWinner) // Winner
				{
					ranking.Data[0].W++;
				}
				else if (playerResult.IsLoser) // Loser
				{
					ranking.Data[0].L++;
				}
				else // TIE!
				{
					ranking.Data[0].T++;
				}
			}
		}

		// Server results never create a match history, while local results create one for this
		// account so the result can be recorded.
		if (PlayerData.MatchHistory == null)
		{
			if (!fromServer)
			{
				// create a new history for local only accounts
				PlayerData.MatchHistory = new MatchHistory(AccountId);
			}
		}

		if (PlayerData.MatchHistory != null)
		{
			PlayerData.MatchHistory.RecordResult(gameResult, playerResult);
			updatePlayerDataMatchHistory();
		}
	}

	bool handleGameResultMessage(GameResultMessage_FeCl message)
	{
		if (SceneSingleton<GameController>.IsInstantiated)
		{
			if (XDebug.Verify(message.GameResult != null && message.GameResult.Players != null))
			{
				// Results for another game are ignored but still return true. ReceivedGameResults
				// is set even when this account has no entry in the result.
				if (message.GameResult.GameId == GameId)
				{
					var gameResult = message.GameResult;
					var playerResult = gameResult.GetPlayerResult(AccountId);
					if (playerResult != null)
					{
						// display rewards
						ApplyRewards(playerResult.Rewards, playerResult.MatchType, true);
						
						// apply game result to decks, match history, etc
						applyGameResult(message.GameResult, true);
					}


					// multiplayer flag
					SceneSingleton<GameController>.Instance.ReceivedGameResults = true;
				}
			}
		}

		return true;
	}

	bool handleGameEndTurnPlayerUpdate(GameEndTurnPlayerUpdate_FeCl message)
	{
		if(!XDebug.Verify(gameState == GameState.InGame)) { return false; }
		if(!XDebug.Verify(GameId == message.GameId)) { return false; }

		if (SceneSingleton<GameController>.IsInstantiated)
		{
			// The player index is checked before lookup. The TimeSpan values are stored as float
			// seconds, so 1.5 minutes becomes 90.
			if (XDebug.Verify(SceneSingleton<GameController>.Instance.Players.IsValidIdx(message.Player)))
			{
				var player = GameController.GetPlayer(message.Player);
				player.DisconnectedGracePeriodRemaining = (float)message.PlayerGameAuxInfo.DisconnectedGracePeriodRemaining.TotalSeconds;
				player.EndTurnBonusTime = (float)message.PlayerGameAuxInfo.EndTurnBonusTime.TotalSeconds;
			}
		}

		return true;
	}

	public static void LogToServer(LogLevel logLevel, string format, params object[] args)
	{
		// Without a ClientController instance nothing is logged or sent.
		if (GlobalSingleton<ClientController>.Instance == null)
		{
			return;
		}

		string message = XDebug.SafeFormatArgs(format, args);

		// Levels other than Info, Warning and Error get no local log line but are still sent when
		// online.
		switch (logLevel) {
			case LogLevel.Info:
				XDebug.Log("LogToServer: {0}", message);
				break;
			case LogLevel.Warning:
				XDebug.LogWarning("LogToServer: {0}", message);
				break;
			case LogLevel.Error:
				XDebug.LogError("LogToServer: {0}", message);
				break;
		}

		if (!GlobalSingleton<ClientController>.Instance.IsStandAlone)
		{
			GlobalSingleton<ClientController>.Instance.Send(new LogMessage(message));
		}
	}

	public void LinkRegisterRhinoAccount(string email, string password, CancellationToken cancel, Action<string> callback)
	{
		// The callback runs when either the response handler has finished or the token is
		// cancelled. It receives the error text from an ErrorMessage, or null on success or
		// cancellation. A response arriving after cancellation is ignored apart from releasing the
		// wait.
		var responseHandledYieldInstruction = new YieldInstructionBasic(keepWaiting: true);
		string error = null;

		var registerMessageId = RegisterMessageHandler(this, (response, callbackContext) => {
			if (!cancel.IsCancellationRequested)
			{
				switch (response)
				{
					case SuccessMessage _:
						// add the rhino account to the list of providers
						XHashSet.GetOrCreate(ref PlayerData.LinkedOAuthProviders).Add(OAuthProvider.Rhino);
						break;
					case ErrorMessage errorResponse:
						error = errorResponse.Error;
						break;
				}
			}

			responseHandledYieldInstruction.keepWaiting = false;
		});

		Send(new LinkRegisterRhinoAccount_ClFe(id: registerMessageId, email: email, password: password));

		WaitAndCall(new AnyYieldInstruction(new IYieldInstruction[] { responseHandledYieldInstruction, YieldInstructionAdapter.Create(cancel) }), delegate
		{
			callback?.Invoke(error);
		});
	}

	/// <summary>
	/// Re-broadcasts the whole player state after a reset. It updates the ranking, drops the
	/// stand-alone rewards controller, reloads missions, dispatches a PlayerDataMessage and pushes
	/// each currency and bonus property, so subscribers refresh from playerData.
	/// </summary>
	void onPlayerDataReset()
	{
		playerData.OnUpdateRanking();
		this.StandAloneRewardsController = null;
		MissionController.OnLoad(playerData);
		MessageHandler.Activate(new PlayerDataMessage(playerData: playerData));
		PropertyChangeHandler.Activate(Property.Gold, playerData.Gold);
		refreshDailyRewards();

		PropertyChangeHandler.Activate(Property.PveBonusEarnedToday, playerData.PveBonusEarnedToday);
        PropertyChangeHandler.Activate(Property.PvpBonusEarnedToday, playerData.PvpBonusEarnedToday);
        PropertyChangeHandler.Activate(Property.PersistentBonusEarnedToday, playerData.PersistentBonusEarnedToday);
        PropertyChangeHandler.Activate(Property.PersistentBonus, playerData.PersistentBonus);
        PropertyChangeHandler.Activate(Property.DailyWins, playerData.DailyWins);

		PropertyChangeHandler.Activate(Property.Essence, playerData.Essence);
		PropertyChangeHandler.Activate(Property.Mythril, playerData.Premium);
		PropertyChangeHandler.Activate(Property.Experience, playerData.Experience);
		PropertyChangeHandler.Activate(Property.Maat, playerData.Maat);
		PropertyChangeHandler.Activate(Property.Emblems, playerData.Emblems);
	}

	bool loadLocal()
	{
		// Returns true only in stand-alone mode. Online it also drops LocalPlayerSave, so every
		// online call routed through this method clears the local save.
		if (!IsStandAlone) {
			ClearLocalPlayerSave();
			return false;
		}

		return true;
	}

	/// <summary>
	/// Clears local player save data when its not needed.
	/// </summary>
	public void ClearLocalPlayerSave()
	{
		this.LocalPlayerSave = null;
	}

	public void ClearPlayerData()
	{
		playerData.Clear();
	}

	public void RetrievePlayerData(bool force = false)
	{
		if (loadLocal())
			return;

		if (!XDebug.Verify(IsLoggedIn))
			return;

		// A request is sent only when forced or when no player data is held yet; the reply is
		// handled elsewhere.
		if (force || !HasPlayerData)
		{
			// player data will be refreshed from the server
			Send(new GetPlayerDataMessage());
		}
	}

	public void SetDifficulty(GameDifficulty difficulty)
	{
		// Setting the current difficulty does nothing: nothing is saved or sent.
		if (Difficulty == difficulty) return;

		if (loadLocal())
		{
			// The chained assignment keeps the in-memory data and the local save equal.
			playerData.Difficulty = LocalPlayerSave.Difficulty = difficulty;
			SaveLocal();
			return;
		}

		// Online, playerData is updated before the server confirms, and the message is sent even
		// if playerData is null.
		if (XDebug.Verify(playerData != null))
		{
			playerData.Difficulty = difficulty;
		}

		Send(new SetDifficultyMessage(difficulty));
	}

	public bool QModeAvailable
	{
		// Q mode needs the AccountBadges status flag and the setting to be enabled.
		get { return playerData != null && (playerData.Flags & PlayerDataStatusFlags.AccountBadges) != 0 && this.GameSettings.QModeEnabled; }
	}

	public bool QModeEnabled
	{
		get { return QModeAvailable && playerData.GetFlag(PlayerDataStatusFlags.QMode); }
		// The setter never changes the flag locally. The new value takes effect only when a
		// "qmode" SetOptionMessage comes back, and in stand-alone mode or when unavailable the
		// setter does nothing.
		set
		{
			if (QModeAvailable && !IsStandAlone)
			{
				Send(new SetOptionMessage("qmode", value ? 1 : 0));
			}
		}
	}

	public event EventHandler OnQModeEnableChanged;

	bool handleSetOptionMessage(SetOptionMessage message)
	{
		if(!XDebug.Verify(message != null && !String.IsNullOrEmpty(message.Option))) { return false; }

		switch (message.Option)
		{
			case "qmode":
				// The old value is read before writing the flag, so the event fires only when
				// QModeEnabled actually changes.
				var oldQMode = this.QModeEnabled;
				playerData.SetFlag(PlayerDataStatusFlags.QMode, message.Value != 0);
				SaveLocal();
				if (oldQMode != QModeEnabled) OnQModeEnableChanged?.Invoke(this, EventArgs.Empty);
				break;
			case "favcard":
				// The option value is reinterpreted as a GUID, and the favorite is changed only if
				// the card database knows that card.
				var newFavCard = new GUID((ulong)message.Value);
				if (XDebug.Verify(MTSingleton<CardDatabase>.Instance.GetCardData(newFavCard, "") != null))
				{
					FavoriteCard = newFavCard;
					SaveLocal();
				}
				break;
			case "favcardbackmaterial":
				var newFavCardbackMaterial = new GUID((ulong)message.Value);
				// An invalid GUID skips validation and is stored as is. Any other GUID must be a
				// known cardback of Background type, or the method returns false with nothing
				// changed.
				if (newFavCardbackMaterial != GUID.Invalid)
				{
					if (XDebug.Verify(MTSingleton<WorldDatabase>.Instance.TryGetCardback(newFavCardbackMaterial, out CardbackData cardbackData), $"handleSetOptionMessage() favcardbackmaterial - invalid cardback {newFavCardbackMaterial}."))
					{
						if (!XDebug.Verify(cardbackData.Type == CardbackType.Background, $"handleSetOptionMessage() favcardbackmaterial - invalid cardback type {newFavCardbackMaterial}."))
						{
							return false;
						}
					}
					else
					{
						return false;
					}
                }
				if(XDebug.Verify(PlayerData != null))
				{
					PlayerData.FavoriteCardback.CardbackBackground = newFavCardbackMaterial;
					SaveLocal();
				}
				break;
			case "favcardbacktrim":
				var newFavCardbackTrim = new GUID((ulong)message.Value);
				// Same rule as the background, except the cardback must be of Trim type.
				if (newFavCardbackTrim != GUID.Invalid)
				{
					if (XDebug.Verify(MTSingleton<WorldDatabase>.Instance.TryGetCardback(newFavCardbackTrim, out CardbackData cardbackData), $"handleSetOptionMessage() favcardbacktrim - invalid cardback {newFavCardbackTrim}."))
					{
						if (!XDebug.Verify(cardbackData.Type == CardbackType.Trim, $"handleSetOptionMessage() favcardbacktrim - invalid cardback type {newFavCardbackTrim}."))
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				if (XDebug.Verify(PlayerData != null))
				{
					PlayerData.FavoriteCardback.CardbackTrim = newFavCardbackTrim;
					SaveLocal();
				}
				break;
			// Unknown options are logged, but the message still counts as handled.
			default:
				XDebug.LogError("handleSetOptionMessage() - unhandled option");
				break;
		}

		return true;
	}

	public void SetPlayerSurvey(PlayerSurvey playerSurvey)
	{
		if (loadLocal())
		{
			playerData.PlayerSurvey = LocalPlayerSave.PlayerSurvey = playerSurvey;
			SaveLocal();
		}
		else
		{
			// Online, the survey is set locally before sending, and the message goes out even if
			// playerData is null.
			if (XDebug.Verify(playerData != null))
			{
				playerData.PlayerSurvey = playerSurvey;
			}

			Send(new PlayerSurveyMessage(playerSurvey));
		}
	}

	public void SendIntroSurveyResponse(WelcomeStage welcomeStage, string responseKey)
	{
		if (!IsStandAlone)
		{
			// The stage is sent as its enum name.
			Send(new PlayerSurveyIncrementalMessage(welcomeStage.ToString(), responseKey));
		}
	}

	public void LogStorySequence(GUID missionGuid, StoryTriggerEvent storyTriggerEvent, float sequenceTime, float sequenceLength, StorySequenceAction storySequenceAction)
	{
		// Story sequences are reported only for valid live games while online.
		if (!IsStandAlone && GameController.IsGameValid && SceneSingleton<GameController>.Instance.IsLive)
		{
			Send(new StorySequenceActionMessage(missionGuid, storyTriggerEvent, sequenceTime, sequenceLength, storySequenceAction));
		}
	}

	public bool ChangePlayerProfile(GUID portrait, Action<NetMessage> callback = null)
	{
		// The portrait must be valid and exist in the world database, and mob accounts are
		// refused.
		if(!XDebug.Verify(portrait != GUID.Invalid && MTSingleton<WorldDatabase>.Instance.GetPlayerPortrait(portrait) != null)) { return false; }

		if(!XDebug.Verify(!IsMob)) { return false; }
		
		if (loadLocal())
		{
			playerData.Portrait = LocalPlayerSave.portrait = portrait;
			SaveLocal();
			// In stand-alone mode the callback gets a locally built message carrying the new
			// portrait.
			callback?.Invoke(new SetPlayerProfileDataMessage(playerData: portrait));
			return true;
		}

		// Online, playerData is not changed here, and the callback receives whatever response
		// arrives.
		var messageId = RegisterMessageHandler(this, (response, callbackContext) => {
			callback?.Invoke(response);
		});

		Send(new SetPlayerProfileDataMessage(id: messageId, playerData: portrait));

		return true;
	}

	public bool ChangePlayerName(string name, Action<NetMessage> callback)
	{
		if (loadLocal())
		{
			// In stand-alone mode the name is saved first, then all player-data listeners are
			// refreshed.
			LocalPlayerSave.name = name;
			setPlayerName(name);
			SaveLocal();
			// Force player data to be refreshed and clean
			onPlayerDataReset();
			callback?.Invoke(new SuccessMessage());
		}
		else
		{
			// Online, the name changes locally only after a SuccessMessage, and the callback gets
			// the response either way.
			var messageId = RegisterMessageHandler(this, (response, callbackContext) => {
				if (response is SuccessMessage)
				{
					PlayerData.Name = name;
					// Force player data to be refreshed and clean
					onPlayerDataReset();
				}

				callback?.Invoke(response);
			});

			Send(new ChangePlayerNameMessage(id: messageId, name: name));
		}

		return true;
	}

	public void RetrieveCollection(Action<CardList> onRetrieveCollection = null)
	{
		// Stand-alone returns the in-memory collection at once. Online, a missing collection is
		// fetched and the callback runs with Collection after any response. Logged-out callers get
		// null.
		if (loadLocal())
		{
			onRetrieveCollection?.Invoke(playerData.Collection);
			return;
		}

		if(XDebug.Verify(IsLoggedIn))
		{
			if (!HasCollection)
			{
				var messageId = RegisterMessageHandler(this, (untypedResponse, callbackContext) => {
					onRetrieveCollection?.Invoke(Collection);
				});

				Send(new GetCollectionMessage(messageId));
				return;
			}
			else if (onRetrieveCollection != null)
			{
				onRetrieveCollection(Collection);
				return;
			}
		}
		else if(onRetrieveCollection != null)
		{
			onRetrieveCollection(null);
		}
	}

	/// <summary>
	/// Returns false only when logged out or when the action is null. Otherwise the action runs now
	/// if the deck list is held, or after the server's reply.
	/// </summary>
	bool getDeckListAndDo(Action action)
	{
		if (!XDebug.Verify(IsLoggedIn && action != null))
		{
			return false;
		}

		if (HasDecklist)
		{
			action();
		}
		else
		{
			var messageId = RegisterMessageHandler(this, (response, callbackContext) => {
				action();
			});

			Send(new GetDeckListMessage(messageId));
		}

		return true;
	}

	public void RetrieveDecklist(Action<DeckList> onRetrieveDecklist = null)
	{
		if (loadLocal())
		{
			onRetrieveDecklist?.Invoke(playerData.DeckList);
			return;
		}

		// The lambda is never null, so a false result here means the player is not logged in, and
		// the callback then gets null.
		if(getDeckListAndDo(() => { onRetrieveDecklist?.Invoke(playerData.DeckList); }))
		{
			return;
		}
		else if (onRetrieveDecklist != null)
		{
			onRetrieveDecklist(null);
		}
	}

	void validateDecks()
	{
		// Each deck is validated against the collection, the player modifiers, the mob flag and
		// the game settings.
		if(!XDebug.Verify(playerData.DeckList != null && playerData.DeckList.Decks != null)) { return; }

		foreach (var deck in playerData.DeckList.Decks)
		{
			deck.Validate(playerData.Collection, playerData.PlayerModifiers, this.IsMob, GameSettings);
		}
	}

	void retrieveDeckHasDecklist(DBID deckId, Action<bool> onRetrieveDeck = null)
	{
		// A deck already held is reported at once as true. Otherwise it is requested, and the
		// callback reports whether it is present once any response arrives. Logged-out callers get
		// false.
		if (HasDeck(deckId))
		{
			onRetrieveDeck?.Invoke(true);
			return;
		}

		if(XDebug.Verify(IsLoggedIn))
		{
			var messageId = RegisterMessageHandler(this, (msg, issuetime) => {
				onRetrieveDeck?.Invoke(HasDeck(deckId));
			});

			Send(new GetDeckMessage(messageId, deckId));
		}
		else
		{
			onRetrieveDeck?.Invoke(false);
		}
	}
}
}
