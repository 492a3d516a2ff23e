/*
 * Starts the client's game sessions and sends the requests that go with them: the site
 * configuration fetch, single-player brawl, practice, puzzle and story games, gauntlet and arena
 * bouts, matchmaking queues, resuming saved games, and in-game actions and events. Most public
 * entry points check the login state first. If a game is already running, they send an exit
 * message and continue in that response's callback through a matching "Connected" method. Replies
 * are routed by registering a handler with RegisterMessageHandler and putting the returned token
 * in the outgoing message. In stand-alone mode, story games are built locally, saves go through
 * adapter functions, and matchmaking server messages are simulated on timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace BrisaTec.Ccg
{
    public partial class ClientController : GlobalSingleton<ClientController>
    {
        /// <summary>
        /// Coroutine that picks the config in this order: the local SiteConfig.Instance when
        /// stand-alone, then the cached ServerInstance, and only then an HTTP GET. The callback
        /// gets null and the last error string if every attempt fails. If retryMax is 0, no request
        /// is made and both values are null. Example: with retryMax 3 and a 2s delay, two failures
        /// followed by a success wait about 4s in total before the callback runs.
        /// </summary>
        IEnumerator getSiteConfig(int retryMax, TimeSpan retryDelay, Action<SiteConfig, string> callback) {
            XDebug.Log("getSiteConfig()");

            SiteConfig siteConfig = null;
            string error = null;

            if (IsStandAlone) {
                siteConfig = SiteConfig.Instance;
            } else if (SiteConfig.ServerInstance != null) {
                siteConfig = SiteConfig.ServerInstance;
            } else {
                StringBuilder sb = new StringBuilder();
                // The query string is built once and reused by every attempt. The base URL is read
                // from ClientSettings again on each pass.
                HttpUtil.AppendUrlKeyValue(sb, "Version", "0.15.2.17");
                HttpUtil.AppendUrlKeyValue(sb, "Platform", Application.platform.ToString());

                int retryCount = 0;
                while (retryCount < retryMax && siteConfig == null) {
                    string uri = string.Concat(MTSingleton<ClientSettings>.Instance.SiteConfigUrl, "?", sb);
                    XDebug.Log("Attempt get site config: {0} retry:{1}", uri, retryCount);
                    using (var request = UnityWebRequest.Get(uri)) {
                        yield return request.SendWebRequest();
                        // Network failures report "MainMenu_ConnectFailed". HTTP and JSON parse
                        // failures both report "InternalError". A later successful attempt resets
                        // error to null.
                        if (!request.isNetworkError) {
                            if (!request.isHttpError) {
                                string failMessage;
                                string responseText = request.downloadHandler.text;
                                if (Json.Parse(responseText, out siteConfig, out failMessage)) {
                                    // Caching the parsed config in ServerInstance lets later calls
                                    // return at once without a request.
                                    // configureServerAddressInitial runs only after the cache is
                                    // set.
                                    SiteConfig.ServerInstance = siteConfig;
                                    error = null;
                                    XDebug.Log("Successfully parsed site config: {0}", responseText);
                                    configureServerAddressInitial();
                                }
                                else {
                                    error = "InternalError";
                                    XDebug.LogWarning("Failed to parse site config: {0}", failMessage);
                                }
                            }
                            else {
                                error = "InternalError";
                                XDebug.LogWarning("Failed to get SiteConfig: {0} HttpError: {1}", uri, request.error);
                            }
                        }
                        else {
                            error = "MainMenu_ConnectFailed";
                            XDebug.LogWarning("Failed to get SiteConfig: {0} NetworkError: {1}", uri, request.error);
                        }
                    }
                    // The delay follows every failed attempt, including the last one, so a run
                    // where all attempts fail still waits once more before the callback.
                    if (siteConfig == null) {
                        yield return new WaitForSeconds((float)retryDelay.TotalSeconds);
                        ++retryCount;
                    }
                }
            }

            // The callback is optional; without one, the result is kept only in ServerInstance on
            // success.
            if (callback != null) {
                callback(siteConfig, error);
            }
        }
        
        //----------------------------------------------------------------------------------------
        // Server requests.
        //----------------------------------------------------------------------------------------

        private void beginSinglePlayerBrawlConnected()
        {
            // The state is set before either branch. Demo mode starts without a deck. Otherwise
            // the lambda runs after getDeckAndStartGame and reads the equipped deck at that time,
            // not when this method was called.
            gameState = GameState.StartingGame_SP;
            if (Globals.DemoMode) {
                Send(new StartSinglePlayerDemoGameMessage_ClFe(GUID.Invalid));
            }
            else {
                getDeckAndStartGame(() => {
                    Send(new StartSinglePlayerGameMessage_ClFe(MatchType.Brawl, GUID.Invalid, playerData.DeckList.Equipped));
                });
            }
        }

        /// <summary>
        /// Same flow as the brawl start, but sends MatchType.Practice and passes practiceDeckId
        /// along with the equipped deck.
        /// </summary>
        private void beginSinglePlayerPracticeConnected(DBID practiceDeckId)
        {
            gameState = GameState.StartingGame_SP;
            if (Globals.DemoMode) {
                Send(new StartSinglePlayerDemoGameMessage_ClFe(GUID.Invalid));
            }
            else {
                getDeckAndStartGame(() => {
                    Send(new StartSinglePlayerGameMessage_ClFe(MatchType.Practice, GUID.Invalid, playerData.DeckList.Equipped, practiceDeckId));
                });
            }
        }

        /// <summary>
        /// Returns early if WorldDatabase has no data for the puzzle. Unlike the other starts, this
        /// does not exit a running game or change gameState. It switches the MainMenu2 subscene to
        /// Puzzle before asking the server to start.
        /// </summary>
        public void BeginPuzzleGame(GUID puzzleGuid)
        {
            if (!XDebug.Verify(WorldDatabase.GetPuzzleData(puzzleGuid) != null)) {
                return;
            }

            if (IsLoggedIn) {
                //Change the scene's subscene to Puzzle then send start message to server
                sceneStack.SetSubscene("MainMenu2", "Puzzle", puzzleGuid);
                Send(new StartSinglePlayerGameMessage_ClFe(MatchType.Puzzle, puzzleGuid, DBID.Invalid));
            }
            else {
                XDebug.Verify(false, "startPuzzle() - Not logged in!");
            }
        }

        /// <summary>
        /// Installed as GameSetup.SaveFunc for stand-alone story games. It stores copies of the
        /// game and its history in the saved-state properties and writes them with SaveLocal. It
        /// then returns whatever StandAloneSaveAdapter returns.
        /// </summary>
        bool standAloneSaveGameStateAdapter(SGame sgame, GameHistory history)
        {
            SavedGameState = sgame.Clone(false);
            SavedGameHistory = history.Clone();
            SaveLocal();

            return StandAloneSaveAdapter(sgame, history);
        }
        
        /// <summary>
        /// Puzzle variant: it keeps no history, so it stores only the state and passes null history
        /// to StandAloneSaveAdapter.
        /// </summary>
        bool standAloneSavePuzzleStateAdapter(SGame sgame, GameHistory history)
        {
            SavedPuzzleState = sgame.Clone(false);
            SaveLocal();

            return StandAloneSaveAdapter(sgame, null);
        }

        public void ContinueSavedGame(Action onFail)
        {
            // MatchType.None is passed for an ordinary saved game; the puzzle path below passes
            // MatchType.Puzzle.
            continueSavedGameConnected(MatchType.None, onFail);
        }

        public void ContinueSavedPuzzle(Action onFail) 
        {
            continueSavedGameConnected(MatchType.Puzzle, onFail);
        }

        /// <summary>
        /// If the player is not logged in, onFail runs at once. Otherwise the handler reacts only
        /// to an ErrorMessage, which clears in-progress games of this match type and then calls
        /// onFail. Any other reply is ignored here.
        /// </summary>
        private void continueSavedGameConnected(MatchType matchType, Action onFail)
        {
            if (!XDebug.Verify(GlobalSingleton<ClientController>.Instance.IsLoggedIn)) {
                if (onFail != null) onFail();
                return;
            }
            
            ulong token = RegisterMessageHandler(this, (NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext) => 
            {
                var mid = untypedMessage.EMessage;
                switch (mid)
                {
                    case EMessage.ErrorMessage:
                        clearInProgressGames(matchType);
                        if(onFail != null) onFail();
                        break;
                    default:
                        break;
                }
            });

            // The token lets the server's reply reach the handler registered above.
            Send(new ResumeGameMessage_ClFe(token, matchType));
        }

        /// <summary>
        /// When a game is running, the brawl starts only inside the exit-game response callback, so
        /// it never overlaps the old game. When not logged in, it only reports through Verify.
        /// </summary>
        public bool BeginSinglePlayerBrawl()
        {
            bool triedConnecting = false;
            if (IsLoggedIn) {
                if (IsInGame) {
                    SendExitGame((NetMessage msg, ResponseTable.CallbackContext t) => 
                    {
                        beginSinglePlayerBrawlConnected();
                    });
                }
                else {
                    beginSinglePlayerBrawlConnected();
                }
            }
            else {
                XDebug.Verify(false, "BeginAiGame() - Not logged in!");
            }
            return triedConnecting;
        }

        public bool BeginSinglePlayerPractice(DBID deckId)
        {
            // PracticeDeckId is stored before the login check, so it changes even when the start
            // is refused.
            PracticeDeckId = deckId;
            bool triedConnecting = false;
            if (IsLoggedIn) {
                if (IsInGame) {
                    SendExitGame((NetMessage msg, ResponseTable.CallbackContext t) => 
                    {
                        beginSinglePlayerPracticeConnected(deckId);
                    });
                }
                else {
                    beginSinglePlayerPracticeConnected(deckId);
                }
            }
            else {
                XDebug.Verify(false, "BeginAiGame() - Not logged in!");
            }
            return triedConnecting;
        }

        /// <summary>
        /// Returns null for a mob account, when mission state is missing, or when no combat mission
        /// exists. Otherwise it returns the first in-progress mission, using the same lookup that
        /// buildStandAloneStory falls back to.
        /// </summary>
        public MissionData GetCurrentStoryMission()
        {
            if (IsMob || !XDebug.Verify(HasMissionState)) {
                return null;
            }
            if (!playerData.Missions.HasCombatMission) {
                return null;
            }
            
            return playerData.Missions.GetFirstInProgress(true);
        }

        /// <summary>
        /// Builds a story GameSetup locally for stand-alone play. GUID.Invalid means "first
        /// in-progress combat mission", and any other GUID is looked up in WorldDatabase. Any
        /// failed check returns null.
        /// </summary>
        GameSetup buildStandAloneStory(GUID mission)
        {
            if (!XDebug.Verify(HasMissionState)) {
                return null;
            }

            MissionData missionData = null;
            if (mission == GUID.Invalid) {
                if (!XDebug.Verify(playerData.Missions.HasCombatMission)) {
                    return null;
                }
                missionData = playerData.Missions.GetFirstInProgress(true);
            }
            else {
                missionData = MTSingleton<WorldDatabase>.Instance.GetMission(mission);
            }

            if (!XDebug.Verify(missionData != null)) {
                return null;
            }
            // The resolved GUID replaces the argument, so the status check below works when
            // GUID.Invalid was passed.
            mission = missionData.Guid;

            // A mission that is either in progress or already complete may be played.
            bool valid = playerData.Missions.IsInProgress(mission) | playerData.Missions.IsComplete(mission);
            if (!XDebug.Verify(valid)) {
                return null;
            }

            // The setup depends on the player's level and difficulty, the game settings, the
            // current language and a fresh RNG from CreateRng.
            GameSetup gameSetup = MissionController.BuildGameSetup(CreateRng(), GameSettings, AccountId, playerData.Level, playerData.Difficulty, missionData, MTSingleton<Localization>.Instance.language);
            if (!XDebug.Verify(gameSetup != null)) {
                return null;
            }
            SDailyMissionCollection dailyMissions = ((IPlayerData)playerData).DailyMissionCollection;
            // With no daily mission collection, the list is null and no daily scripts are
            // attached.
            List<GUID> activeDailyMissions = dailyMissions != null ? dailyMissions.GetActiveDailyAndBreadcrumbMissionGuids(MatchType.Story) : null;
            if (activeDailyMissions != null) {
                // Daily mission scripts are attached to the local player's setup, found by
                // AccountId.
                PlayerSetup playerSetup = gameSetup.players[getPlayerIndex(gameSetup, AccountId)];
                foreach (GUID dailyMission in activeDailyMissions) {
                    SDailyMissionState.InitializeScript(gameSetup.Scenario, gameSetup, playerSetup, dailyMission);
                }
            }
            return gameSetup;
        }

        private void beginStoryMissionConnected(GUID mission)
        {
            // In the empty branch, Verify reports the missing mission state and no start message
            // is sent.
            gameState = GameState.StartingGame_SP;

            if (Globals.DemoMode) {
                Send(new StartSinglePlayerDemoGameMessage_ClFe(GUID.Invalid));
            }
            else if (!XDebug.Verify(HasMissionState)) {
            }
            else {

                getDeckAndStartGame(() => {
                    // The mission GUID is sent unchanged, so GUID.Invalid reaches the server as
                    // is.
                    Send(new StartSinglePlayerGameMessage_ClFe(MatchType.Story, mission, DBID.Invalid));
                });
            }
        }

        public bool BeginStoryMission(int sceneval) {
            // With no mission given, GUID.Invalid is passed, which selects the first in-progress
            // mission.
            return beginStoryMission(GUID.Invalid, false, sceneval);
        }

        public bool BeginStoryMission(GUID mission, int sceneval)
        {
            return beginStoryMission(mission, false, sceneval);
        }

        public bool BeginStoryMission(MissionData mission)
        {
            // The mission's Chapter is used as the sceneval argument.
            return BeginStoryMission(mission.Guid, mission.Chapter);
        }

        public bool RetryStoryMission(GUID mission, int sceneval)
        {
            return beginStoryMission(mission, true, sceneval);
        }

        /// <summary>
        /// The retry flag is set on CombatSceneParameters before branching, so both modes see it.
        /// Stand-alone mode builds the setup, resets saves, marks a story game in progress, routes
        /// saves through standAloneSaveGameStateAdapter and loads the Story combat scene directly.
        /// </summary>
        private bool beginStoryMission(GUID mission, bool storyModeMissionRetry, int sceneval)
        {
            CombatSceneParameters.GetOrCreateInstance().IsStoryModeMissionRetry = storyModeMissionRetry;

            if (IsStandAlone) {
                GameSetup gameSetup = buildStandAloneStory(mission);
                if (!XDebug.Verify(gameSetup != null)) {
                    return false;
                }

                resetSaveState();
                GlobalSingleton<ClientController>.Instance.SetPlayerDataFlag(PlayerDataStatusFlags.StoryGameInProgress, true);
                // Resolves the in-progress mission the same way buildStandAloneStory does, so
                // InProgressGuid matches the mission that was built.
                playerData.InProgressGuid = mission != GUID.Invalid ? mission : playerData.Missions.GetFirstInProgress(true).Guid;

                gameSetup.SaveFunc = standAloneSaveGameStateAdapter;
                loadCombatScene(gameSetup, "Story", sceneval, getPlayerIndex(gameSetup, AccountId));
            }
            else {
                if (IsInGame) {
                    SendExitGame((NetMessage msg, ResponseTable.CallbackContext t) =>
                    {
                        beginStoryMissionConnected(mission);
                    });
                }
                else {
                    beginStoryMissionConnected(mission);
                }
            }
            // The online path returns true as soon as the request is queued. The game itself
            // starts later, asynchronously.
            return true;
        }

        //
        // Gauntlet
        //

        public void BeginGauntletBout(Action<bool> onComplete)
        {
            // Four preconditions: gauntlet state is OnDeck, the stage is below the level's stage
            // count (for example, stages 0 to 4 in a five-stage level), the deck is valid, and the
            // player is logged in. Each failure reports false through onComplete.
            if (!XDebug.Verify(GlobalSingleton<ClientController>.Instance.HasGauntletState && GlobalSingleton<ClientController>.Instance.GauntletState.State == GauntletState.EState.OnDeck)) {
                doOnComplete(onComplete, false);
                return;
            }
            if (!XDebug.Verify(GlobalSingleton<ClientController>.Instance.GauntletState.Stage < MTSingleton<WorldDatabase>.Instance.gauntletdb.GetNumStagesInLevel(GlobalSingleton<ClientController>.Instance.GauntletState.Level))) {
                doOnComplete(onComplete, false);
                return;
            }
            if (!XDebug.Verify(GlobalSingleton<ClientController>.Instance.GauntletState.IsDeckValid)) {
                doOnComplete(onComplete, false);
                return;
            }

            if (XDebug.Verify(GlobalSingleton<ClientController>.Instance.IsLoggedIn)) {
                if (IsInGame) {
                    SendExitGame((NetMessage msg, ResponseTable.CallbackContext t) => {
                        beginGauntletBoutConnected(onComplete);
                    });
                }
                else {
                    beginGauntletBoutConnected(onComplete);
                }
            }
            else {
                doOnComplete(onComplete, false);
            }
        }
        /// <summary>
        /// The reply counts as success only if it is a GauntletActionNextBout_FeCl for the Next
        /// action with a GameSetup and a Stage, and gauntlet state still exists. On success, the
        /// game setup is applied before the gauntlet state advances. onComplete is called either
        /// way.
        /// </summary>
        private void beginGauntletBoutConnected(Action<bool> onComplete)
        {
            ulong token = GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(this, (NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext) =>
            {
                GauntletActionNextBout_FeCl responseMessage = untypedMessage as GauntletActionNextBout_FeCl;
                bool success = responseMessage != null && responseMessage.Action == GauntletState.EAction.Next && responseMessage.GameSetup != null && responseMessage.Stage != null && GlobalSingleton<ClientController>.Instance.GauntletState != null;
                if (success) {
                    GlobalSingleton<ClientController>.Instance.SetGameSetup(responseMessage.GameSetup);
                    GlobalSingleton<ClientController>.Instance.GauntletState.HandleNextBout(responseMessage.Stage);
                }
                doOnComplete(onComplete, success);
            });
            // The current stage is sent with the Next action.
            GlobalSingleton<ClientController>.Instance.Send(new GauntletAction_ClFe(token, GauntletState.EAction.Next, GlobalSingleton<ClientController>.Instance.GauntletState.Stage));
        }

        /// <summary>
        /// The matchmaking queue and any active challenge are cancelled before the preconditions
        /// are checked, so they are dropped even when the bout is then refused.
        /// </summary>
        public bool BeginArenaBout(ulong token)
        {
            CancelMatchQueue();

            Challenge challenge;
            Challenger challenger;
            if (GetActiveChallengeState(out challenge, out challenger)) {
                if (challenge != null) {
                    GlobalSingleton<ClientSocialManager>.Instance.CancelChallenge(challenge.MatchGroupId);
                }
                if (challenger != null && challenger.Accepted) {
                    GlobalSingleton<ClientSocialManager>.Instance.DeclineChallenge(challenger.Other.AccountId);
                }
            }

            if (!XDebug.Verify(HasArenaState && ArenaState.State == ArenaState.EState.OnDeck)) {
                return false;
            }
            if (!XDebug.Verify(ArenaState.Stage < 9)) {
                return false;
            }
            if (!XDebug.Verify(ArenaState.IsDeckValid)) {
                return false;
            }
            if (!XDebug.Verify(IsLoggedIn)) {
                return false;
            }

            if (IsInGame) {
                SendExitGame((NetMessage msg, ResponseTable.CallbackContext t) => {
                    beginArenaBoutConnected(token);
                });
            }
            else {
                beginArenaBoutConnected(token);
            }
            return true;
        }

        /// <summary>
        /// An arena bout is recorded as matchmaking data of type Arena with its entry time. The
        /// caller supplies the token, so the caller owns the reply handling.
        /// </summary>
        private void beginArenaBoutConnected(ulong token)
        {
            ClearMatchMakingData();
            matchMakingData.matchType = MatchType.Arena;
            matchMakingData.matchQueueEnterTime = XTime.Milliseconds;
            GlobalSingleton<ClientController>.Instance.Send(new ArenaAction_ClFe(token, ArenaState.EAction.Next, GlobalSingleton<ClientController>.Instance.ArenaState.Stage));
        }

        //
        // Match queues
        //

        void beginMatchmakingQueueChallenge(MatchType matchType, DBID matchGroupId, DBID matchDeckId)
        {
            // Only records the match group and deck for a challenge match; nothing is sent to the
            // server.
            ClearMatchMakingData();
            matchMakingData.matchType = matchType;
            matchMakingData.matchQueueEnterTime = XTime.Milliseconds;
            matchMakingData.matchGroupId = matchGroupId;
            matchMakingData.matchDeckId = matchDeckId;
        }

        /// <summary>
        /// Leaves any current queue or on-deck match and any active challenge before joining, then
        /// resets the matchmaking data. Stand-alone mode fakes the server: after 1s it delivers an
        /// enter-queue message, and after 2s an on-deck message, each through handleMessageLoggedIn
        /// and then the callback.
        /// </summary>
        public void JoinMatchmakingQueue(MatchType matchType, ulong token, Action<NetMessage, ResponseTable.CallbackContext> callback, DBID deckId)
        {
            if (IsMatchOnDeck || InMatchQueue) {
                CancelMatchQueue();
            }

            // Updating dynamic music only for Matchmaking
            GlobalSingleton<AudioData>.Instance.MusicController.SetMatchmaking(true);

            Challenge challenge;
            Challenger challenger;
            if (GetActiveChallengeState(out challenge, out challenger)) {
                if (challenge != null) {
                    GlobalSingleton<ClientSocialManager>.Instance.CancelChallenge(challenge.MatchGroupId);
                }
                if (challenger != null && challenger.Accepted) {
                    GlobalSingleton<ClientSocialManager>.Instance.DeclineChallenge(challenger.Other.AccountId);
                }
            }

            ClearMatchMakingData();
            matchMakingData.matchType = matchType;
            matchMakingData.matchQueueEnterTime = XTime.Milliseconds;

            if (IsStandAlone) {
                DBID matchSessionId = DBID.Generate(DBID.Class.Other);
                this.DoAfterDelay(1f,  () => {
                    // An invalid deckId falls back to the equipped deck. The deck is chosen when
                    // the timer fires, not when the method is called.
                    matchMakingData.matchDeckId = deckId.IsValid ? deckId : playerData.EquippedDeckId;
                    var enterMatchmakingMessage = new EnterMatchmakingQueue_FeCl(token, matchSessionId, matchType, 4500, matchMakingData.matchDeckId);
                    handleMessageLoggedIn(enterMatchmakingMessage);
                    callback(enterMatchmakingMessage, new ResponseTable.CallbackContext(0, XTime.Milliseconds));
                });

                this.DoAfterDelay(2f,  () => {
                    var onDeckMessage = new MatchOnDeck_FeCl(token, matchSessionId, DBID.Generate(DBID.Class.Game), matchType, 2, 1000, true);
                    handleMessageLoggedIn(onDeckMessage);
                    callback(onDeckMessage, new ResponseTable.CallbackContext(0, XTime.Milliseconds));
                });
            }
            else {
                if (Globals.DemoMode) {
                    Send(new EnterMatchmakingQueueDemo_ClFe(DBID.Generate(DBID.Class.Other), matchType, GUID.Invalid));
                }
                else {
                    getDeckListAndDo(()=> {
                        // By the time the deck list arrives, the queue may have been cancelled or
                        // replaced. The request is sent only if the queue's match type still
                        // equals matchType.
                        if (XDebug.Verify(HasDecklist && MatchQueueMatchType == matchType)) {
                            matchMakingData.matchDeckId = deckId.IsValid ? deckId : playerData.EquippedDeckId;                            
                            Send(new EnterMatchmakingQueue_ClFe(token, matchType, matchMakingData.matchDeckId, GetPlayerPrefs_GetMatchFlags(matchType)));
                        }
                    });
                }
            }
        }

        public void MatchReady(bool value)
        {
            // Only valid while a match is on deck. The server receives the given value for the
            // on-deck game.
            if (XDebug.Verify(IsMatchOnDeck)) {
                matchMakingData.localPlayerReady = true;
                Send(new MatchOnDeck_ClFe(matchMakingData.onDeckGameId, value));
            }
        }

        /// <summary>
        /// Turns matchmaking music off. When online, it declines an on-deck match the player has
        /// not yet accepted, or otherwise cancels the queue session.
        /// </summary>
        public void CancelMatchQueue()
        {

            GlobalSingleton<AudioData>.Instance.MusicController.SetMatchmaking(false);

            if (!IsStandAlone && IsLoggedIn) {
                if (IsMatchOnDeck && !MatchLocalPlayerReady) {
                    Send(new MatchOnDeck_ClFe(matchMakingData.onDeckGameId, false));
                }
                else if (InMatchQueue){
                    Send(new CancelMatchmakingQueue_ClFe(matchMakingData.matchSessionId));
                }
            }
            // The timestamp updates on every call, even when nothing was queued.
            LookingForMatchTime = Time.time;

            if (IsMatchOnDeck || InMatchQueue) {
                // The match type is read before ClearMatchMakingData so the Cancelled event can
                // still report it. The event fires only if something was actually pending.
                MatchType matchType = matchMakingData.matchType;
                ClearMatchMakingData();
                if (OnMatchMakingDataChanged != null) {
                    OnMatchMakingDataChanged(MatchMakingEvent.Cancelled, matchType);
                }
            }
        }

        /// <summary>
        /// The current outgoing challenge is checked first: it counts if matchType is None or
        /// matches. Otherwise the first accepted challenger with a valid account and a matching
        /// type is returned. If the challenge exists but has a different type, challenge stays
        /// non-null even when the result is false.
        /// </summary>
        public static bool GetActiveChallengeState(out Challenge challenge, out Challenger challenger, MatchType matchType = MatchType.None)
        {
            challenger = null;
            challenge = GlobalSingleton<ClientController>.IsInstantiated && GlobalSingleton<ClientController>.Instance.Social != null ? GlobalSingleton<ClientController>.Instance.Social.CurrentChallenge : null;
            if (challenge != null) {
                if (matchType == MatchType.None || challenge.MatchType == matchType) {
                    return true;
                }
            }

            if (GlobalSingleton<ClientController>.IsInstantiated && GlobalSingleton<ClientController>.Instance.Social != null && GlobalSingleton<ClientController>.Instance.Social.Challengers != null) {
                // The dictionary values are copied into a list so List.Find can be used.
                challenger = GlobalSingleton<ClientController>.Instance.Social.Challengers.Values.ToList().Find((Challenger entry) => {
                    if (entry.Other.AccountId != DBID.Invalid) {
                        if (matchType == MatchType.None || entry.MatchType == matchType) {
                            return entry.Accepted;
                        }
                    }
                    return false;
                });
                if (challenger != null) {
                    return true;
                }
            }
            return false;
        }

        //
        // Disconnect support
        //

        private void clearCallbacks()
        {
            // Only OnDisconnect is cleared here.
            OnDisconnect = null;
        }

        public void PushScene(string scene, string subscene = null)
        {
			//NOTE: Bit hacky, but stack shouldn't ever get too big
			sceneStack.Remove(scene);
            // Removing before pushing keeps at most one entry per scene and moves it to the top
            // with the new subscene.
            sceneStack.Push(scene, subscene);
        }

        public void ChangeEmail(string email, Action<string> callback)
        {
            // The local Email changes only after a SuccessMessage, and the callback then gets
            // null. An ErrorMessage passes its error string on, and any other reply yields
            // "InternalError".
            ulong token = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
                if (untypedResponse is SuccessMessage) {
                    playerData.Email = email;
                    callback(null);
                }
                else if (untypedResponse is ErrorMessage) {
                    callback((untypedResponse as ErrorMessage).Error);
                }
                else {
                    XDebug.Verify(false, "Unhandled response: {0}", untypedResponse);
                    callback("InternalError");
                }
            });
            
            // The current language is sent along with the new address.
            Send(new ChangeEmailMessage_ClFe(token, email, MTSingleton<Localization>.Instance.language));
        }
        
        public void ClearNewCards()
        {
            // New-card state is cleared locally first. Stand-alone mode then persists it with
            // SaveLocal, while online mode tells the server.
            SetPlayerDataFlag(PlayerDataStatusFlags.HasNewCards, false);

            foreach (var cardInfo in Collection) {
                cardInfo.Value.ClearNewFlag();
            }

            if (IsStandAlone) {
                SaveLocal();
            } 
            else {
                Send(new ClearNewCardsMessage());
            }
        }
        
        public void EnterGame(GameSetup gameSetup)
        {
            // Acts only for a live game that includes the local account. The server is notified
            // only when logged in, and match history is recorded only when it exists.
            if (SceneSingleton<GameController>.Instance.IsLive) {
                if (gameSetup.GetPlayer(AccountId) == null) {
                    return;
                }

                if (IsLoggedIn) {
                    Send(new EnterGameMessage(GameId));
                }

                if (PlayerData.MatchHistory != null) {
                    PlayerData.MatchHistory.EnterGame(gameSetup, AccountId, false);
                }

                GlobalSingleton<ClientSocialManager>.Instance.ProcessGameSetup(gameSetup);
            }
        }
        
        public void SendExitGame(Action<NetMessage, ResponseTable.CallbackContext> action = null)
        {
            // When gameState is not InGame, nothing is sent and action is never called. A token of
            // 0 means no reply handler was registered. The game id is cleared even in stand-alone
            // mode, where no message is sent.
            if (gameState == GameState.InGame) {
                ulong token = 0;
                if (action != null) {
                    token = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
                        action(untypedResponse, callbackContext);
                    });
                }
                if (!IsStandAlone) {
                    Send(new ExitGameMessage_ClFe(token, GameId));
                }
                ClearGameId();
            }
        }
        
        public ulong SendGameAction(int index, int player, GameAction action, uint prechecksum, uint postchecksum, int movesConsidered)
        {
            // Returns 0 when not in a game; otherwise it returns the token that identifies the
            // server's reply. Both checksums and GameSyncCounter are sent for the server to
            // compare.
            if (!IsInGame) {
                return 0;
            }
            ulong token = GetResponseToken();
            Send(new GameActionMessage(token, GameId, index, player, action, prechecksum, postchecksum, GameSyncCounter, movesConsidered, 0));
            return token;
        }

        public ulong SendGameEvent(IGameEvent gameEvent)
        {
            if (!IsInGame) {
                return 0;
            }
            // The throttle budget drains at ClientEventThrottle units per 60 seconds of unscaled
            // time and never goes below zero. Each event adds its cost, even an event that is then
            // refused. Example: limit 60, budget 30, 10s elapsed gives 30 - 10 = 20, and a cost of
            // 5 makes 25, which is sent.
            float deltaTime = Time.unscaledTime - lastGameEventThrottle;
            currentGameEventThrottle = XMath.Max(0f, currentGameEventThrottle - deltaTime * GameSettings.ClientEventThrottle / 60f);
            currentGameEventThrottle += gameEvent.ThrottleCost;

            // An event that pushes the budget past the limit is dropped, and the method returns 0.
            if (currentGameEventThrottle > GameSettings.ClientEventThrottle) {
                return 0;
            }

            ulong token = GetResponseToken();
            
            // The event itself chooses whether it goes over the reliable or the unreliable
            // channel.
            if (gameEvent.IsNetReliable()) {
                Send(new GameEventMessage(token, GameId, gameEvent));
            } else {
                SendUnreliable(new GameEventMessage(token, GameId, gameEvent));
            }
            return token;
        }

        private bool doOnComplete(Action<bool> onComplete, bool value)
        {
            // A missing callback is reported through Verify and skipped. The value is returned
            // either way, so callers can write `return doOnComplete(...)`.
            if (XDebug.Verify(onComplete != null)) {
                onComplete(value);
            }
            return value;
        }

        public void StartGauntlet(bool gold, Action<bool> onComplete)
        {
            if (XDebug.Verify(IsLoggedIn)) {
                // Success requires a GetGauntletState_FeCl reply and player gauntlet state with a
                // draft state by the time the handler runs. Only then is GauntletInProgress set.
                ulong token = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
                    bool success = false;
                    if (XDebug.Verify(untypedResponse is GetGauntletState_FeCl)) {
                        if (XDebug.Verify(playerData.GauntletState != null && playerData.GauntletState.DraftState != null)) {
                            GauntletInProgress = true;
                            success = true;
                        }
                    }
                    doOnComplete(onComplete, success);
                });
                // The gold flag is sent as 0 when true and 1 when false.
                Send(new GauntletAction_ClFe(token, GauntletState.EAction.Start, gold ? 0 : 1));
            }
            else {
                doOnComplete(onComplete, false);
            }
        }
    }
}
