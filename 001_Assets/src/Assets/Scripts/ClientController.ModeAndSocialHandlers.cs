/*
 * Handles server-to-client messages for daily missions, ranked and league data, game modes,
 * account and OAuth linking, social challenges and matchmaking, and updates the player data and
 * matchmaking state held on the singleton controller. Most handlers return true once the message
 * is consumed, and false when a verified precondition fails. Matchmaking moves through the
 * enter-queue, queue-update, on-deck and on-deck-update messages. Each of these checks the stored
 * session or game id before changing matchMakingData and raising OnMatchMakingDataChanged. A
 * coroutine polls that state once per second to refresh social notifications, and the game-start,
 * resume and replay handlers end by loading the combat scene with a panel to return to.
 */
using System;
using System.Collections;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg {

  public partial class ClientController : GlobalSingleton<ClientController> {


    /// <summary>
    /// Forwards the reroll response to the daily mission collection only when the message is
    /// non-null and a collection exists. It returns true either way, so the message counts as
    /// handled even when it is dropped.
    /// </summary>
    private bool handleDailyMissionRerollResponseMessage(DailyMissionRerollResponse_FeCl message) {

      if (XDebug.Verify(message != null)) {
        if (this.HasDailyMissionCollection) {
          GlobalSingleton<ClientController>.Instance.DailyMissionCollection.
            HandleDailyMissionRerollResponseMessage(message);
        }
      }
      return true;
    }


    /// <summary>
    /// Broadcasts with null or empty text are skipped, and nothing happens until the social manager
    /// exists. The localize flag and the text are passed through unchanged.
    /// </summary>
    private bool handleNotificationBroadcastMessage(NotificationBroadcastMessage message) {
      if (ClientSocialManager.IsInstantiated && !string.IsNullOrEmpty(message.Message)) {
        ClientSocialManager.Instance.NotifyNotificationBroadcast(message.Localize, message.Message);
      }
      return true;
    }


    /// <summary>
    /// Hands the season, league, name and RP straight to HandleJoinLeague with no checks here.
    /// </summary>
    private bool handleJoinLeagueMessage(JoinLeague_FeCl message) {
      this.HandleJoinLeague(message.Season, message.League, message.Name, message.RP);
      return true;
    }


    /// <summary>
    /// In stand-alone mode the acknowledgement is applied locally to playerData and saved, because
    /// there is no server round trip. Otherwise only the acknowledgement message is sent, and local
    /// state is not touched here.
    /// </summary>
    public void AcknowledgeLoginNotification(GUID loginNotificationGuid) {

      if (this.IsStandAlone) {
        SLoginNotificationController.AcknowledgeNotification(XDebug.LogInstance, loginNotificationGuid, this.playerData);
        this.SaveLocal(false, true);
      }
      else {
        this.Send(new LoginNotificationAcknowledged_ClFe(loginNotificationGuid));
      }
    }


    /// <summary>
    /// Replaces the client inventory with the server's copy through setInventory.
    /// </summary>
    private bool handleGetInventoryMessage(InventoryGetResponse_FeCl message) {
      this.setInventory(message.Inventory);
      return true;
    }


    private bool handleGetGauntletState(GetGauntletState_FeCl message) {
      this.setGauntletState(message.GauntletState);
      return true;
    }


    /// <summary>
    /// Only checks that gauntlet state already exists: true if it does, false if it is missing. The
    /// action itself changes nothing here.
    /// </summary>
    private bool handleGauntletAction(GauntletAction_FeCl message) {
      if (XDebug.Verify(this.playerData.GauntletState != null)) {
        return true;
      }
      return false;
    }


    private bool handleGetArenaState(GetArenaState_FeCl message) {
      this.setArenaState(message.ArenaState);
      return true;
    }


    /// <summary>
    /// Only the Result action is acted on. Any other action is accepted unchanged as long as arena
    /// state exists, and false is returned when it does not.
    /// </summary>
    private bool handleArenaAction(ArenaAction_FeCl message) {
      if (XDebug.Verify(this.playerData.ArenaState != null)) {
        switch (message.Action) {
          case ArenaState.EAction.Result:
            // The as cast yields null if the message is not an ArenaActionBoutResult_FeCl; the
            // value is passed on either way.
            return this.handleArenaActionResult(message as ArenaActionBoutResult_FeCl);
          default:
            return true;
        }
      }
      return false;
    }


    /// <summary>
    /// The arena state's own result for the bout becomes this handler's result.
    /// </summary>
    private bool handleArenaActionResult(ArenaActionBoutResult_FeCl message) {
      if (XDebug.Verify(this.playerData.ArenaState != null)) {
        return this.playerData.ArenaState.HandleBoutResult(message);
      }
      return false;
    }




    /// <summary>
    /// Applies only a valid portrait, and only once the player has a name; onPlayerDataReset then
    /// lets dependents refresh. The message is still reported handled when it is ignored.
    /// </summary>
    private bool handleSetPlayerProfileData(SetPlayerProfileDataMessage message) {
      if (message.Portrait != GUID.Invalid) {
        if (XDebug.Verify(!string.IsNullOrEmpty(playerData.Name))) {
          this.playerData.Portrait = message.Portrait;
          this.onPlayerDataReset();
        }
      }
      return true;
    }



    /// <summary>
    /// Overwrites the whole flag set with the server's value rather than merging it. Ignored while
    /// there is no player data.
    /// </summary>
    private bool handleSetPlayerFlag(SetPlayerFlagMessage message) {
      if (playerData != null) {
        this.playerData.Flags = message.Flags;
      }
      return true;
    }


    /// <summary>
    /// Records the name and pending email and adds the pending-verification bit while keeping the
    /// other flags. It then raises the registration-status event so listeners see the new state.
    /// </summary>
    private bool handleGuestAccountRegisterPending(GuestAccountRegisterPendingMessage message) {
      this.setPlayerName(message.PlayerName);
      this.playerData.Email = message.PendingEmail;
      this.playerData.Flags |= PlayerDataStatusFlags.IsAccountPendingVerification;
      this.raiseGuestAccountRegistrationStatusChanged();
      return true;
    }


    private bool handleGuestAccountRegistered(GuestAccountRegisteredMessage message) {
      this.onGuestAccountRegistered();
      return true;
    }


    /// <summary>
    /// Clears both the pending-verification and guest bits, records that a registered login
    /// happened, and raises the event. Both the registration message and OAuth browser linking call
    /// this.
    /// </summary>
    private void onGuestAccountRegistered() {
      this.playerData.SetFlag(PlayerDataStatusFlags.IsAccountPendingVerification, false);
      this.playerData.SetFlag(PlayerDataStatusFlags.IsGuestAccount, false);
      this.HasRegisteredLoggedIn = true;
      this.raiseGuestAccountRegistrationStatusChanged();
    }


    /// <summary>
    /// The null check skips raising the event when it has no subscribers.
    /// </summary>
    private void raiseGuestAccountRegistrationStatusChanged() {
      if (GuestAccountRegistrationStatusChanged != null)
        GuestAccountRegistrationStatusChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Clears the stored game id only when the exiting account is the local one. A live
    /// GameController is told in every case, so it can react to any player leaving.
    /// </summary>
    private bool handleExitGameMessage(ExitGameMessage_FeCl message) {

      if (message.AccountId == AccountId) {
        this.ClearGameId();
      }

      if (GameController.IsInstantiated) {
        GameController.Instance.HandleExitGame(message.AccountId);
      }

      return true;
    }


    /// <summary>
    /// MatchType.None clears every mode. Brawl and Story share SavedGameState and SavedGameHistory,
    /// so clearing either one wipes the other's saved game as well. For example, Puzzle clears only
    /// the puzzle flag, SavedPuzzleState and InProgressPuzzleGuid, and leaves brawl and story saves
    /// intact. Match history is then pruned and the save state is reset with true.
    /// </summary>
    private void clearInProgressGames(MatchType matchType) {

      if ((matchType == MatchType.None) || (matchType == MatchType.Brawl)) {
        this.PlayerData.SetFlag(PlayerDataStatusFlags.BrawlGameInProgress, false);
        this.PlayerData.SavedGameState = null;
        this.PlayerData.SavedGameHistory = null;
      }
      if ((matchType == MatchType.None) || (matchType == MatchType.Story)) {
        this.PlayerData.SetFlag(PlayerDataStatusFlags.StoryGameInProgress, false);
        this.PlayerData.SavedGameState = null;
        this.PlayerData.SavedGameHistory = null;
        this.PlayerData.InProgressGuid = GUID.Invalid;
      }
      if ((matchType == MatchType.None) || (matchType == MatchType.Puzzle)) {
        this.PlayerData.SetFlag(PlayerDataStatusFlags.PuzzleGameInProgress, false);
        this.PlayerData.SavedPuzzleState = null;
        this.PlayerData.InProgressPuzzleGuid = GUID.Invalid;
      }

      if (this.PlayerData.MatchHistory != null) {
        // Skipped when there is no match history.
        this.PlayerData.MatchHistory.Prune(3100u);
      }

      this.resetSaveState(true);
    }


    /// <summary>
    /// Clears nothing unless player data exists; the message's match type picks which in-progress
    /// games are dropped.
    /// </summary>
    private bool handleResetSaveStateMessage(ResetSaveStateMessage message) {
      if (XDebug.Verify(this.HasPlayerData)) {
        this.clearInProgressGames(message.MatchType);
      }
      return true;
    }

    /// <summary>
    /// An invalid LeagueId means the message carries season data. Any other id means it carries
    /// data for that league.
    /// </summary>
    private bool handleGetRankedInfoMessage(GetRankedInfo_FeCl message) {
      if (!XDebug.Verify(message != null)) {
        return false;
      }


      if (message.LeagueId == DBID.Invalid) {
        // Season JSON is parsed only when its sequence id differs from the cached one, so a
        // repeated id leaves seasonInfo as it is. Missing or unparsable data returns false before
        // the cache or the sequence id changes.
        if (message.SequenceId != this.SeasonInfoSequenceId) {
          if (!XDebug.Verify((message.Data != null))) {
            return false;
          }

          if (!XDebug.Verify(Json.Parse(message.Data, out SeasonInfo season))) {
            return false;
          }

          // The sequence id is stored before the null check on season, so a parsed null still
          // counts as received. In that case CurrentSeason keeps its old value.
          this.SeasonInfoSequenceId = message.SequenceId;
          this.seasonInfo = season;

          if (season != null) {
            this.CurrentSeason = season.Index;
          }

        }

        //// Let ranked panel know to check updates
        //// Done this way because this handler is called for ranked refresh from all scenes (like matchmaking, postgame, etc...)
        if (RankedPanel.IsInstantiated) {
          // The panel is told even when the sequence id was unchanged, so it can recheck what it
          // shows.
          if (RankedPanel.Instance.IsActive()) {
            RankedPanel.Instance.OnReceiveSeasonData();
          }
        }
      }
      else {
        // League data that is missing or fails to parse is skipped without error and the cache
        // stays unchanged, but the panel is still notified.
        if ((message.Data != null) && (Json.Parse(message.Data, out LeagueInfo league))) {
          this.CacheLeagueData(message.LeagueId, message.SequenceId, league);
        }

        //// Let ranked panel know to check updates
        //// Done this way because this handler is called for ranked refresh from all scenes (like matchmaking, postgame, etc...)
        if (RankedPanel.IsInstantiated) {
          if (RankedPanel.Instance.IsActive()) {
            RankedPanel.Instance.OnReceiveLeagueData();
          }
        }
      }
      return true;
    }


    private bool handleLinkOAuthProviderBrowserLinked(LinkOAuthProviderBrowserLinked_FeCl message) {
      // Creates the provider set on first use and then adds the provider. Linking a provider also
      // promotes a guest to a registered account through onGuestAccountRegistered.
      XHashSet.GetOrCreate(ref this.PlayerData.LinkedOAuthProviders).Add(message.OAuthProvider);
      this.onGuestAccountRegistered();
      return true;
    }


    /// <summary>
    /// After the provider is removed, an empty set is replaced by null, so null is the only form of
    /// "no linked providers" and the next link recreates the set through GetOrCreate.
    /// </summary>
    private bool handleOAuthProviderUnlinked(UnlinkOAuthProvider_FeCl message) {
      if (this.PlayerData.LinkedOAuthProviders != null) {
        this.PlayerData.LinkedOAuthProviders.Remove(message.OAuthProvider);
        if (this.PlayerData.LinkedOAuthProviders.Count == 0) {
          this.PlayerData.LinkedOAuthProviders = null;
        }
      }
      return true;
    }


    /// <summary>
    /// Accepts social data only for the local account. PostDeserializeFixup runs before
    /// ReceiveSocial, so the social manager receives the fixed-up object.
    /// </summary>
    private bool handleClientSocialMessage(ClientSocial_FeCl message) {

      if (!XDebug.Verify(message.AccountId == this.AccountId)) {
        return false;
      }
      if (!XDebug.Verify(message.Social != null)) {
        return false;
      }

      this.Social = message.Social;
      this.Social.PostDeserializeFixup();

      ClientSocialManager.Instance.ReceiveSocial();

      return true;
    }


    /// <summary>
    /// Passes the message to the social manager and returns its result.
    /// </summary>
    private bool handleSocialActionMessage(SocialAction_FeCl message) {
      return ClientSocialManager.Instance.HandleSocialActionMessage(message);
    }


    private bool handleSocialNotifyMessage(SocialNotify_FeCl message) {
      return ClientSocialManager.Instance.HandleSocialNotifyMessage(message);
    }


    /// <summary>
    /// Starts challenge matchmaking only when the message's match group id matches the outgoing
    /// challenge or the named challenger's entry. An error, missing social data or no match returns
    /// false and leaves the queue alone. Any current queue is cancelled first so the challenge
    /// queue replaces it.
    /// </summary>
    private bool handleQueueChallengeGame(QueueChallengeGame_FeCl message) {

      if (this.Social == null) {
        return false;
      }
      if (!string.IsNullOrEmpty(message.Error)) {
        return false;
      }

      if (Social.CurrentChallenge != null && Social.CurrentChallenge.MatchGroupId == message.MatchGroupId) {
        CancelMatchQueue();
        beginMatchmakingQueueChallenge(Social.CurrentChallenge.MatchType, message.MatchGroupId, message.DeckId);
        this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.StatusUpdate, matchMakingData.matchType);
        return true;
      }
      // The outgoing challenge is checked first. A challenger is looked up by ChallengerId and
      // must also carry the same group id.
      if (this.Social.Challengers != null && this.Social.Challengers.TryGetValue(message.ChallengerId, out Challenger challenger) && challenger.MatchGroupId == message.MatchGroupId) {
        CancelMatchQueue();
        beginMatchmakingQueueChallenge(challenger.MatchType, message.MatchGroupId, message.DeckId);
        this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.StatusUpdate, matchMakingData.matchType);
        return true;
      }

      return false;
    }


    private bool handleSocialChallengeStateUpdate(SocialChallengeStateUpdate_FeCl message) {
      return ClientSocialManager.Instance.HandleSocialChallengeStateUpdateMessage(message);
    }


    /// <summary>
    /// Ends recording only for the game held by the GameController. Messages for other games, or
    /// messages that arrive when either singleton is missing, are accepted and ignored.
    /// </summary>
    private bool handleEndBroadcastMessage(EndBroadCast_FeCl message) {
      if (!GameRecorder.IsInstantiated || !GameController.IsInstantiated) {
        return true;
      }
      if (GameController.Instance.SGame.GameId != message.GameId) {
        return true;
      }
      GameRecorder.Instance.EndBroadcast();
      return true;
    }


    /// <summary>
    /// Returns the index of the player whose id equals pov, where an invalid pov means the local
    /// account. FindIndex gives -1 when no player matches, while a missing setup or player list
    /// yields 0.
    /// </summary>
    private int getPlayerIndex(GameSetup gameSetup, DBID pov) {
      if (!XDebug.Verify(gameSetup != null && gameSetup.players != null)) {
        return 0;
      }
      if (pov == DBID.Invalid) {
        pov = this.AccountId;
      }
      return gameSetup.players.FindIndex(player => player.id == pov);
    }


    /// <summary>
    /// Prefers the setup embedded in a full game state. A message with only a setup starts a fresh
    /// scene load, while a game state is loaded as given. resetSaveState(false) runs before the
    /// mode flag is set.
    /// </summary>
    private bool handleStartSinglePlayerGameMessage(StartSinglePlayerGameMessage_FeCl message) {

      if (!XDebug.Verify(this.AccountId == message.AccountId)) {
        return false;
      }

      SGame game = message.Game;
      GameSetup gameSetup = message.Game != null ? message.Game.GameSetup : message.GameSetup;
      if (!XDebug.Verify(gameSetup != null || game != null)) {
        return false;
      }

      this.resetSaveState(false);

      string panel;
      object panelParams = null;

      // Each mode sets its in-progress flag and picks the panel to return to after the game. Story
      // and Puzzle also record the mission guid, and Puzzle passes it as the panel parameter.
      // Modes not listed set no flag and return to the play menu.
      switch (gameSetup.MatchType) {
        case MatchType.Story:
          GlobalSingleton<ClientController>.Instance.SetPlayerDataFlag(PlayerDataStatusFlags.StoryGameInProgress, true);
          this.playerData.InProgressGuid = gameSetup.MissionGuid;
          panel = EPanel.Story.ToString();
          break;
        case MatchType.Practice:
          GlobalSingleton<ClientController>.Instance.SetPlayerDataFlag(PlayerDataStatusFlags.PracticeGameInProgress, true);
          panel = EPanel.DeckSelect.ToString();
          break;
        case MatchType.Brawl:
          GlobalSingleton<ClientController>.Instance.SetPlayerDataFlag(PlayerDataStatusFlags.BrawlGameInProgress, true);
          panel = EPanel.Brawl.ToString();
          break;
        case MatchType.Puzzle:
          GlobalSingleton<ClientController>.Instance.SetPlayerDataFlag(PlayerDataStatusFlags.PuzzleGameInProgress, true);
          this.playerData.InProgressPuzzleGuid = gameSetup.MissionGuid;
          panel = EPanel.Puzzle.ToString();
          panelParams = gameSetup.MissionGuid;
          break;
        case MatchType.Trials:
          GlobalSingleton<ClientController>.Instance.SetPlayerDataFlag(PlayerDataStatusFlags.TrialsInProgress, true);
          panel = EPanel.PlayMenu.ToString();
          break;
        default:
          panel = EPanel.PlayMenu.ToString();
          break;
      }

      // Any queued pregame actions are dropped before loading.
      this.pregameActionQueue = null;

      // Without a game state, the scene builds a new game from the setup and seats the local
      // account at its index in the player list.
      if (game == null) {
        this.loadCombatScene(gameSetup, panel, panelParams, this.getPlayerIndex(gameSetup, this.AccountId));
      }
      else {
        this.SetGameSetup(gameSetup);
        this.LoadCombatScene(panel, panelParams, game, null);
      }

      return true;
    }


    /// <summary>
    /// Requires the record, its game state and its setup. History may be null, and then counts as
    /// zero entries.
    /// </summary>
    private bool handleResumeGameMessage(ResumeGameMessage_FeCl message) {

      if (!XDebug.Verify(
        (message != null) &&
        (message.GameRecord != null) &&
        (message.GameRecord.GameState != null) &&
        (message.GameRecord.GameState.GameSetup != null))) {
        return false;
      }

      SGame gameState = message.GameRecord.GameState;
      GameHistory gameHistory = message.GameRecord.History;

      // ApplicationInitialize runs first. The setup is then stored together with the history
      // count, and only after that does ValidateHistory run on the state.
      ApplicationInitialize();

      // Set the setup.

      int historyCount = gameHistory != null ? gameHistory.Count : 0;

      this.SetGameSetup(gameState.GameSetup, historyCount);

      gameState.ValidateHistory(gameHistory);

      // The default return panel is the current sub-scene and its value. Gauntlet, arena and brawl
      // replace it with a fixed panel name and no parameters, and gauntlet and arena also request
      // their state from the server when none is cached.
      string resumePanelName = this.CurrentScene != null ? this.CurrentScene.SubScene : null;
      object resumePanelParams = this.CurrentScene != null ? this.CurrentScene.Value : null;

      if (gameState.GameSetup.MatchType == MatchType.Gauntlet) {
        if (this.PlayerData.GauntletState == null) {
          this.Send(new GetGauntletState_ClFe(0u));
        }
        resumePanelName = "Gauntlet";
        resumePanelParams = null;
      }
      else if (gameState.GameSetup.MatchType == MatchType.Arena) {
        if (this.PlayerData.ArenaState == null) {
          this.Send(new GetArenaState_ClFe(0u));
        }
        resumePanelName = "Arena";
        resumePanelParams = null;
      }
      else if (gameState.GameSetup.MatchType == MatchType.Brawl) {
        resumePanelName = "Brawl";
        resumePanelParams = null;
      }

      // Pass resume infomation to combat scene parameters for loading

      CombatSceneParameters combatSceneParameters = GlobalSingleton<CombatSceneParameters>.GetOrCreateInstance();
      // Timing from the aux info is copied onto the shared CombatSceneParameters singleton before
      // loading, so the combat scene can read it. The grace period and bonus time are converted
      // from TimeSpan to float seconds; for example, 1.5 minutes becomes 90f.
      combatSceneParameters.PlayerDisconnectedGracePeriodRemaining = (float)message.PlayerGameAuxInfo.DisconnectedGracePeriodRemaining.TotalSeconds;
      combatSceneParameters.PlayerEndTurnBonusTime = (float)message.PlayerGameAuxInfo.EndTurnBonusTime.TotalSeconds;
      combatSceneParameters.ResumeDisconnectedEndTurnPauseTime = message.GameAuxInfo.DisconnectedEndTurnPauseTime;
      combatSceneParameters.ResumeEndTurnPauseTime = message.GameAuxInfo.EndTurnPauseTime;
      combatSceneParameters.ResumeTurnTimeOffset = message.TurnTimeOffset;

      // Do the load

      this.LoadCombatScene(resumePanelName, resumePanelParams, gameState, gameHistory);

      return true;
    }


    /// <summary>
    /// Parses the JSON game record, appends any extra history nodes, validates the result and loads
    /// a replay scene from the point of view given by pov. Every failure returns false, and a
    /// failed validation also shows the ReplayError dialog.
    /// </summary>
    public bool HandleReplayMessage(Replay_FeCl message, DBID pov) {
      if (!XDebug.Verify(message != null, "Cast error")) {
        return false;
      }
      if (!XDebug.Verify(message.GameRecord != null, "Null game record")) {
        return false;
      }

      if (!XDebug.Verify(Json.Parse(message.GameRecord, out GameRecord gameRecord), "Error parsing game record")) {
        return false;
      }
      if (!XDebug.Verify((gameRecord.GameState != null) && (gameRecord.GameState.GameSetup != null) && (gameRecord.History != null), "Invalid game record")) {
        return false;
      }

      // Additional nodes are appended after the record's own history in the order they were
      // received.
      if (message.AdditionalHistory != null) {
        foreach (var node in message.AdditionalHistory) {
          gameRecord.History.Add(node);
        }
      }


      bool rebroadcast = false;

      // A null result from Validate is treated as an invalid replay.
      if (GameRecord.Validate(gameRecord.GameState.GameSetup, gameRecord.History, DBID.Invalid, -1, rebroadcast) == null) {
        GameDialog.Show(Localization.Get("ReplayError"), Localization.Get("OK"), (int tok) => {
          GameDialog.Hide(tok);
        }, 0);
        return false;
      }

      {

        string resumePanelName = null;
        object resumePanelParams = null;

        // From the main menu, the return panel is the first of Ranked, player profile or Community
        // that is on the panel stack and instantiated, together with that panel's own parameters.
        // Otherwise both values stay null.
        if (MainMenu2.IsInstantiated) {
          if (this.PanelStack.Contains(EPanel.Ranked) && RankedPanel.IsInstantiated) {
            resumePanelName = EPanel.Ranked.ToString();
            resumePanelParams = RankedPanel.Instance.GetPanelParams();
          }
          else if (this.PanelStack.Contains(EPanel.PlayerProfileMenu) && PlayerProfileDetailsPanel.IsInstantiated) {
            resumePanelName = EPanel.PlayerProfileMenu.ToString();
            resumePanelParams = PlayerProfileDetailsPanel.Instance.GetPanelParams();
          }
          else if (this.PanelStack.Contains(EPanel.Community) && CommunityPanel.IsInstantiated) {
            resumePanelName = EPanel.Community.ToString();
            resumePanelParams = CommunityPanel.Instance.GetPanelParams();
          }
        }

        // The Live flag picks Live or Replay, and the game id is stored with that type before the
        // scene loads.
        ReplayType replayType = (ReplayType)(message.Live ? ReplayType.Live : ReplayType.Replay);
        this.SetGameId(message.GameId, replayType);
        this.LoadCombatSceneReplay(resumePanelName, resumePanelParams, gameRecord.GameState, gameRecord.History, pov, replayType);

      }

      return true;
    }


    /// <summary>
    /// Resets every matchmaking field to its idle value; playerCount returns to 1 rather than 0.
    /// </summary>
    public void ClearMatchMakingData() {
      this.matchMakingData.matchSessionId = DBID.Invalid;
      this.matchMakingData.matchQueueEnterTime = 0;
      this.matchMakingData.matchType = MatchType.None;
      this.matchMakingData.matchGroupId = DBID.Invalid;
      this.matchMakingData.matchDeckId = DBID.Invalid;
      this.matchMakingData.allowAutoReady = false;
      this.matchMakingData.onDeckGameId = DBID.Invalid;
      this.matchMakingData.onDeckExpiry = 0;
      this.matchMakingData.localPlayerReady = false;
      this.matchMakingData.playerCount = 1;
      this.matchMakingData.readyCount = 0;
    }


    /// <summary>
    /// Clears only the on-deck and ready fields. Session, type, group, deck and queue enter time
    /// are kept, so the player stays queued with the original timer.
    /// </summary>
    public void ClearMatchMakingDataReturnToQueue() {
      this.matchMakingData.onDeckGameId = DBID.Invalid;
      this.matchMakingData.onDeckExpiry = 0;
      this.matchMakingData.localPlayerReady = false;
      this.matchMakingData.playerCount = 1;
      this.matchMakingData.readyCount = 0;
    }


    private bool handleEnterMatchmakingQueueMessage(EnterMatchmakingQueue_FeCl message) {

      // During a multiplayer game the client refuses to queue and sends a cancel for the offered
      // session. Single-player games may queue.
      if (this.IsInGame) {
        GameSetup gameSetup = this.GetGameSetup();
        if (XDebug.Verify(gameSetup != null)) {
          if (!GameSetup.IsSinglePlayerFromMatchType(gameSetup.MatchType)) {
            XDebug.Log("handleEnterMatchmakingQueueMessage - ignored message (in multi-player game, now allowed in queue)");
            this.Send(new CancelMatchmakingQueue_ClFe(message.MatchSessionId));
            return true;
          }
        }
      }

      // When not already queued, the message's type, session and deck, plus the current time,
      // start the queue. The checks below then reject a message for a different match type, or for
      // a different session when a valid session id is stored.
      if (!this.InMatchQueue) {
        this.matchMakingData.matchType = message.MatchType;
        this.matchMakingData.matchSessionId = message.MatchSessionId;
        this.matchMakingData.matchQueueEnterTime = XTime.Milliseconds;
        this.matchMakingData.matchDeckId = message.DeckId;
      }

      if (matchMakingData.matchType != message.MatchType) {
        XDebug.Log($"handleEnterMatchmakingQueueMessage - ignored message {message.MatchType} expected {matchMakingData.matchType})");
        return true;
      }

      if (matchMakingData.matchSessionId.IsValid && (matchMakingData.matchSessionId != message.MatchSessionId)) {
        XDebug.Log($"handleEnterMatchmakingQueueMessage - ignored message {message.MatchSessionId} expected {matchMakingData.matchSessionId})");
        return true;
      }

      // The session id is assigned again to cover a stored id that was invalid.
      this.matchMakingData.matchSessionId = message.MatchSessionId;


      this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.StatusUpdate, matchMakingData.matchType);
      return true;
    }


    /// <summary>
    /// Blocks the notification while that mode's panel is open in the main menu. Modes not listed,
    /// and any time outside the main menu, always allow it.
    /// </summary>
    private bool allowMatchmakingNotification(MatchType matchType) {
      bool allowNotification = true;
      if (MainMenu2.IsInstantiated) {
        switch (matchType) {
          case MatchType.Arena: allowNotification &= !ArenaPanel.IsInstantiated || !ArenaPanel.Instance.IsActive(); break;
          case MatchType.Ranked: allowNotification &= !RankedPanel.IsInstantiated || !RankedPanel.Instance.IsActive(); break;
          case MatchType.TwoHG: allowNotification &= !Casual2v2Panel.IsInstantiated || !Casual2v2Panel.Instance.IsActive(); break;
          case MatchType.Versus: allowNotification &= !Casual1v1Panel.IsInstantiated || !Casual1v1Panel.Instance.IsActive(); break;
        }
      }
      return allowNotification;
    }


    /// <summary>
    /// Endless coroutine that reuses one WaitForSeconds to tick once per second. While queued and
    /// allowed, it either shows the on-deck notification and removes the in-queue one, or refreshes
    /// the in-queue one with elapsed time and player count. Otherwise it clears both and posts a
    /// challenge-pending notice when a challenge is active. It does nothing while the social
    /// manager is missing.
    /// </summary>
    private IEnumerator matchMakingNotificationUpdate() {

      WaitForSeconds delay = new WaitForSeconds(1f);

      while (true) {
        if (ClientSocialManager.IsInstantiated) {
          if (InMatchQueue && allowMatchmakingNotification(MatchQueueMatchType)) {
            if (IsMatchOnDeck && MatchOnDeckExpiry > 0) {
              ClientSocialManager.Instance.RemoveNotificationsOfType(SocialNotify.MatchInQueue);
              ClientSocialManager.Instance.NotifyMatchOnDeck(matchMakingData.matchType, MatchOnDeckExpiry, this.onClickNotificationMatchOnDeck);
            }
            else {
              // The in-queue notification is clickable only from the main menu.
              Action onClick = null;
              if (MainMenu2.IsInstantiated) {
                onClick = this.onClickNotificationInMatchQueue;
              }
              ClientSocialManager.Instance.NotifyMatchInQueue(matchMakingData.matchType, TimeInMatchQueue, matchMakingData.playerCount, onClick);
            }
          }
          else {
            ClientSocialManager.Instance.RemoveNotificationsOfType(SocialNotify.MatchInQueue);
            ClientSocialManager.Instance.RemoveNotificationsOfType(SocialNotify.MatchOnDeck);

            if (GetActiveChallengeState(out Challenge challenge, out Challenger challenger)) {
              // The outgoing challenge's match type is used when present; otherwise the
              // challenger's type is used.
              MatchType matchType = challenge != null ? challenge.MatchType : challenger.MatchType;

              if (allowMatchmakingNotification(matchType)) {
                ClientSocialManager.Instance.NotifyChallengePending(matchType);
              }
            }
          }
        }

        yield return delay;
      }
    }


    private void onClickNotificationInMatchQueue() {
      if (MainMenu2.IsInstantiated) {
        MainMenu2.Instance.ShowMatchQueuePanel();
      }
    }


    /// <summary>
    /// Opens the queue panel from the main menu. In a game it exits after a fade, and elsewhere it
    /// tries the top bar's back button.
    /// </summary>
    private void onClickNotificationMatchOnDeck() {
      if (MainMenu2.IsInstantiated) {
        MainMenu2.Instance.ShowMatchQueuePanel();
      }
      else if (GameController.IsInstantiated) {
        GameController.Instance.ExitGameAfterFade();
      }
      else if (TopBar.IsInstantiated) {
        TopBar.Instance.TryPressBackButton();
      }
    }


    /// <summary>
    /// Only updates for the current session while queued are applied. Removed clears all
    /// matchmaking data and raises Cancelled with the type captured before clearing. Otherwise
    /// Status plus one becomes playerCount; for example, Status 2 gives 3. These updates are
    /// expected only before a match is on deck.
    /// </summary>
    private bool handleMatchmakingQueueUpdateMessage(MatchmakingQueueUpdate_FeCl message) {
      if (this.InMatchQueue && this.matchMakingData.matchSessionId == message.MatchSessionId) {
        if (message.Removed) {

          MatchType restoreNotificationMatchType = this.matchMakingData.matchType;
          this.ClearMatchMakingData();
          this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.Cancelled, restoreNotificationMatchType);
        }
        // Else  no longer churned when mactmaking update came in (see elsewhere in function); now
        //  logic changed to use whether game is on-deck and if so stop churning mactmaking updates.
        else if (XDebug.Verify(!IsMatchOnDeck)) {
          this.matchMakingData.playerCount = ((int)message.Status) + 1;
          this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.StatusUpdate, matchMakingData.matchType);
        }
      }

      return true;
    }


    private bool handleMatchOnDeckMessage(MatchOnDeck_FeCl message) {
      if (!XDebug.Verify(message.GameId != DBID.Invalid)) {
        return false;
      }

      // A match offered while not queued, while already on deck or for another session is answered
      // with a MatchOnDeck_ClFe carrying false, and the message is still reported handled.
      if (!this.InMatchQueue || this.IsMatchOnDeck || (this.matchMakingData.matchSessionId != message.MatchSessionId)) {
        this.Send(new MatchOnDeck_ClFe(message.GameId, false));
        return true;
      }

      // Note that the above channing of mactmaking updates causes an infinite loop if the game is marked on-deck
      // so  this mechanism has changed to use whether or not the game is on-deck for stopping churn.

      if (GlobalSingleton<AudioData>.Instance.MusicController.MusicMode == MusicController.MusicModeT.Matchmaking) {
        // Matchmaking music fades out before the match-found cue plays; any other music mode keeps
        // playing under the cue.
        GlobalSingleton<AudioData>.Instance.MusicController.Stop(GlobalSingleton<AudioData>.Instance.MusicFadeOutTime);
      }
      GlobalSingleton<AudioData>.Instance.MusicController.PlayMatchFound();

      this.matchMakingData.allowAutoReady = message.AllowAutoReady;
      this.matchMakingData.onDeckGameId = message.GameId;
      // The expiry is absolute: the current milliseconds plus the period. For example, a 15000 ms
      // period at time 100000 expires at 115000.
      this.matchMakingData.onDeckExpiry = XTime.Milliseconds + message.ExpirationPeriod;
      this.matchMakingData.playerCount = message.PlayerTotal;

      this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.MatchOnDeck, matchMakingData.matchType);
      return true;
    }


    /// <summary>
    /// Updates for a game that is not the one on deck are logged and return false.
    /// </summary>
    private bool handleMatchOnDeckUpdateMessage(MatchOnDeckUpdate_FeCl message) {

      if (!this.IsMatchOnDeck || (message.GameId != this.MatchOnDeckGameId)) {
        XDebug.Log($"handleMatchOnDeckUpdateMessage - ignored message for game {message.GameId} current game is {matchMakingData.onDeckGameId}");
        return false;
      }

      // A PlayerTotal of zero means the game left the ready queue. With ReturnToQueue only the
      // on-deck fields are cleared so the player stays queued; otherwise all matchmaking data is
      // cleared. The match type is captured before clearing so the event still carries it.
      if (message.PlayerTotal == 0) {

        // Game removed from ready queue - cancelled

        if (this.IsMatchOnDeck && message.ReturnToQueue) {
          // Leave queued, but don't expect notification that we're re-queued to arrive transactionally
          // (be resilient about not restoring queued state in case of losing connection, etc.)

          MatchType restoreNotificationMatchType = this.matchMakingData.matchType;
          this.ClearMatchMakingDataReturnToQueue();
          this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.ReturnToQueue, restoreNotificationMatchType);
        }
        else {

          MatchType restoreNotificationMatchType = this.matchMakingData.matchType;
          this.ClearMatchMakingData();
          this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.Cancelled, restoreNotificationMatchType);
        }
      }
      else {
        // A non-zero total updates the ready and player counts shown while the match is on deck.
        this.matchMakingData.readyCount = message.ReadyCount;
        this.matchMakingData.playerCount = message.PlayerTotal;
        this.OnMatchMakingDataChanged?.Invoke(MatchMakingEvent.StatusUpdate, matchMakingData.matchType);
      }
      return true;
    }
  }
}
