/*
 * Client-side networking core for the card game. Each frame, Update checks debug hotkeys and then
 * runs the handler for the current ConnectionState. Those handlers pull messages from
 * clientConnection through the reliable-sequence buffer, send each one to a typed handler chosen
 * by its EMessage, and then pass it to the general dispatch in handleMessage (response table,
 * default handler, listeners). Across the connect, login, reconnect and logged-in states, the
 * handlers share clientConnection, netMessageReliableBuffer, ping, loginParams and
 * ConnectionState. A dropped connection either starts a reconnect login or ends in ConnectFailed,
 * and server game settings changes update crash reporting, disabled match types and localization
 * tables.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = System.Random;
using System.IO;
using Object = UnityEngine.Object;
using TMPro;

using System.Security.Cryptography;
using BrisaTec.Util;
using static BrisaTec.Util.Json;
using BrisaTec.Ccg;

namespace BrisaTec.Ccg {
public partial class ClientController : GlobalSingleton<ClientController> {

    //Client status and state
    //=======================

    IEnumerator DoWaitAndCall(IYieldInstruction yieldInstruction, Action callback) {
        // When callback is null the coroutine ends at once, without yielding on the instruction at
        // all.
        if (callback != null) {
            yield return yieldInstruction;
            callback();
        }
    }

    /// <summary>
    /// Sends a browser OAuth link request and reports the outcome through callback: a link code on
    /// success, or an error string. The callback runs later, from the message pump, once the
    /// matching response arrives.
    /// </summary>
    public void LinkOAuthBrowser(Action<XResult<string>> callback)
    {
        // In stand-alone mode there is no server, so the callback gets a synchronous
        // "NotSupported" error and nothing is sent.
        if (IsStandAlone) {
            callback?.Invoke(XResult<string>.FromError("NotSupported"));
            return;
        }

        // The handler is registered before the request goes out, and its token is sent with the
        // request so the response can be routed back here. The response is matched by type: a
        // LinkOAuthProviderBrowserResponse_FeCl yields its LinkCode, an ErrorMessage yields its
        // Error, and anything else is logged and reported as "InternalError".
        var token = RegisterMessageHandler(this, (untypedResponse, callbackContext) => {
            string error = null;
            var response = untypedResponse as LinkOAuthProviderBrowserResponse_FeCl;
            if (response != null) {
                callback?.Invoke(XResult.FromResult(response.LinkCode));
                return;
            }
            var errorResponse = untypedResponse as ErrorMessage;
            if (errorResponse != null) {
                error = errorResponse.Error;
            } else {
                XDebug.LogWarning("Unhandled response: {0}", untypedResponse);
                error = "InternalError";
            }
            callback?.Invoke(XResult<string>.FromError(error));
        });
        this.Send(new LinkOAuthProviderBrowser_ClFe(token));
    }

    //Connection and login/reconnect
    //==============================

    /// <summary>
    /// Handles hotkey input and advances the connection state machine each frame.
    /// </summary>
    private void Update() {
        // Hotkeys are checked every frame, whatever the connection state.
        checkForHotkeyInput();
        switch(ConnectionState) {
            case ConnectionState.Connecting:
                updateConnecting();
                break;
            case ConnectionState.Reconnecting:
                updateReconnecting();
                break;
            case ConnectionState.Connected:
                updateConnected();
                break;
            case ConnectionState.SendingHello:
                updateSendingHello();
                break;
            case ConnectionState.ReceivedHelloResponse:
                updateRecievedHelloResponse();
                break;
            case ConnectionState.LoggingIn:
            case ConnectionState.LoggingInTFA:
                updateLoggingIn();
                break;
            case ConnectionState.LoggingInReconnect:
                updateLoggingInReconnect();
                break;
            case ConnectionState.LoggedIn:
                updateLoggedIn();
                break;
            case ConnectionState.StandAlone:
                updateStandAlone();
                break;
            // ConnectFailed and LoggedOut need no per-frame work, so the client sits idle until
            // something outside this loop changes the state.
            case ConnectionState.ConnectFailed:
            case ConnectionState.LoggedOut:
                break;
        }
    }

    private void checkForHotkeyInput() {
        bool ctrl = BrisaTec.Ccg.InputController.IsControlModifier;

        // F1 toggles the performance overlay only while the control modifier is held. F12 saves a
        // screenshot with no modifier.
        if (UnityEngine.Input.GetKeyDown(KeyCode.F1) && ctrl) {
            BrisaTec.Util.GlobalSingleton<PerformanceTracker>.Instance.ToggleVisible();
        }
        if (Input.GetKeyDown(KeyCode.F12)) {
            BrisaTec.Util.ScreenShots.Save();
        }
    }

    /// <summary>
    /// The order matters. The connection is closed and the state set to ConnectFailed before
    /// listeners are notified, so no update method keeps polling the dead connection while the
    /// failure is handled.
    /// </summary>
    private void reconnectFailed(string error) {
        clientConnection.Close();
        ConnectionState = ConnectionState.ConnectFailed;
        XDebug.Log("Failed to reconnect with error:{0}", error);
        onReconnectFailed(error);
    }

    private void onReconnectFailed(string error)
    {
        // A registered OnReconnectFailed subscriber replaces the default dialog entirely; the two
        // never both run.
        if (OnReconnectFailed != null) {
            OnReconnectFailed (error);
        }
        else {
            defaultReconnectFailed (error);
        }
    }
    private void defaultReconnectFailed(string error)
    {
        // Shows a single-button dialog. Pressing OK hides it and returns to the main menu.
        GameDialog.Show(Localization.Get("ReconnectFailed"), Localization.Get("OK"),
            tok => {
            GameDialog.Hide(tok);
            LoadMainMenu();
            });
    }

    /// <summary>
    /// Runs each frame while reconnecting. Once the socket is connected, it sends a reconnect
    /// login. If the socket has closed, it starts another connect attempt. Otherwise it waits for
    /// the connect in progress.
    /// </summary>
    private void updateReconnecting() {
        // Without stored login parameters there is nothing to reconnect with, so the attempt fails
        // straight away.
        if (loginParams == null) {
            reconnectFailed("null loginParams");
            return;
        }
        if (clientConnection.IsConnected) {
            // The state moves to LoggingInReconnect before the message is sent, so the next frame
            // goes to updateLoggingInReconnect and the login is not sent again.
            ConnectionState = ConnectionState.LoggingInReconnect;
            //Note: In the common case of reconnecting to the home menu, just ignore the state and allow reconnect.

            //Send login with reconnect.
            int historyCount = 0;
            // History length and state checksum default to 0 when no game is in progress. They
            // come from the live GameController when it holds a valid game, or else from the
            // CombatSceneParameters snapshot if that has both a history and a game state.
            uint stateChecksum = 0;
            if (gameState == GameState.InGame && GameController.IsGameValid) {
                historyCount = GameController.Instance.History.Count;
                stateChecksum = GameController.Instance.SGame.Checksum(0);
            } else if (gameState == GameState.InGame &&
                       CombatSceneParameters.IsInstantiated &&
                       CombatSceneParameters.Instance.History != null &&
                       CombatSceneParameters.Instance.SGame != null) {
                historyCount = CombatSceneParameters.Instance.History.Count;
                stateChecksum = CombatSceneParameters.Instance.SGame.Checksum(0);
            }
            // LastRecvSeq is the last sequence number the reliable buffer accepted. It is included
            // so the server can tell which of its messages this client has already received.
            clientConnection.SendUnreliable(new LoginWithReconnectTokenMessage(
                AccountId, ReconnectToken, GameId, historyCount, stateChecksum, netMessageReliableBuffer.LastRecvSeq));
            XDebug.Log("Sent login with reconnect token. LastRecvSeq={0}", netMessageReliableBuffer.LastRecvSeq);
        }
        else if (clientConnection.IsClosed) {
            tryConnect();
        }
    }

    /// <summary>
    /// Returns the next message, or null when the connection is closed, nothing is waiting, or
    /// sequence checking failed.
    /// </summary>
    private NetMessage tryReceiveMessage() {
        if (clientConnection.IsClosed)
            return null;

        var messageDesc = clientConnection.ReceiveMessage();
        var message = messageDesc.Message;
        
        // An empty receive counts as success. Only a real message goes through the reliable
        // buffer's sequence check.
        bool success = (message == null) ||
            netMessageReliableBuffer.ProcessReceivedMessageSeq(clientConnection, messageDesc.Seq);
        
        if (success == false) {
            XDebug.LogWarning("tryReceiveMessage.ForceDisconnect()");
            // A sequence failure means the stream can no longer be trusted, so the connection is
            // rebooted and the message is dropped rather than handled.
            rebootConnection("Reliable buffer error on receiving message");
            return null;
        }

        return message;
    }

    /// <summary>
    /// Fallback handler for connection-level messages that any state may receive: settings, pings,
    /// sequence acks and forced logout. Success messages are ignored quietly; every other unmatched
    /// type is logged with the current state.
    /// </summary>
    private void defaultMessageHandler(NetMessage message)
    {
        if (!XDebug.Verify(message != null)) {
            return;
        }

        switch(message.EMessage) {
            case EMessage.GameSettings:  handleTypedMessage<GameSettingsMessage>(message, handleGameSettingsMessage); break;
            case EMessage.GameSettingsChanged: handleTypedMessage<GameSettingsChangedMessage>(message, handleGameSettingsChangedMessage); break;
            case EMessage.Ping:          handleTypedMessage<PingMessage_FeCl>(message, handlePingMessage); break;
            case EMessage.SeqAck:        handleTypedMessage<SeqAckMessage>(message, handleSeqAckMessage); break;
            case EMessage.ForcedLogout:  handleTypedMessage<ForcedLogout>(message, handleForcedLogout); break;
            default:
                if ((message.EMessage != EMessage.Success))
                XDebug.LogWarning("Unhandled message from server: {0}; state:{1}", message.ToString(), ConnectionState);
                break;
        }
    }

    /// <summary>
    /// Runs after the state-specific switch, so every message goes through here even if a typed
    /// handler already took it. A nonzero token is looked up in the response table. The
    /// DefaultMessageHandler listeners run only if no pending request claimed the message, while
    /// the MessageHandler listeners get every message.
    /// </summary>
    void handleMessage (NetMessage message)
    {
        bool isRequested = false;
        if (message.Token != 0) {
            string error = responseTable.Activate(message, out isRequested);
            if (error != null) {
                XDebug.LogWarning(error);
            }
        }
        if (!isRequested) {
            DefaultMessageHandler.Activate(message);
        }
        MessageHandler.Activate(message);
    }

    private void updateLoggingIn() {
        NetMessage message;
        // Keeps receiving messages in one frame only while the state is still a login state. When
        // a handler moves the state on, for example after a login response, the loop stops and the
        // remaining messages wait for the next state's update method.
        while ((ConnectionState == ConnectionState.LoggingIn || ConnectionState == ConnectionState.LoggingInTFA) && ((message = tryReceiveMessage()) != null)) {
            switch(message.EMessage) {
                case EMessage.Hello:         handleTypedMessage<GreetingsMessage>(message, handleGreetingsMessage); break;
                case EMessage.LoginResponse: handleTypedMessage<LoginResponseMessage>(message, handleLoginResponseMessage); break;
                case EMessage.Error:         handleTypedMessage<ErrorMessage>(message, handleErrorMessageWhileConnecting); break;
                case EMessage.ClosedBetaAccessRequired: handleTypedMessage<ClosedBetaAccessRequiredMessage_FeCl>(message, handleClosedBetaAccessRequiredMessage); break;
                default:            defaultMessageHandler(message); break;
            }
            handleMessage (message);
        }
        // Closure is checked after the message loop, so messages that arrived before the drop are
        // still handled.
        if (clientConnection.IsClosed) {
            handleDisconnectWhileConnecting();
        }
    }

    private void updateLoggingInReconnect() {
        // Unlike the normal login loop, this handles at most one message per frame.
        NetMessage message = tryReceiveMessage();
        if (message != null) {
            switch(message.EMessage) {
                case EMessage.Hello:               handleTypedMessage<GreetingsMessage>(message, handleGreetingsMessage); break;
                case EMessage.LoginWithReconnectToken: handleTypedMessage<ReconnectResponseMessage>(message, handleReconnectResponseMessage); break;
                case EMessage.Error:
                    var errorMessage = message as ErrorMessage;
                    if (XDebug.Verify(errorMessage != null)) {
                        // A server error ends the reconnect at once. The return skips the general
                        // dispatch and the closed-connection check, since reconnectFailed has
                        // already closed the connection and set ConnectFailed.
                        reconnectFailed(errorMessage.Error);
                    }
                    return;
                default:                   defaultMessageHandler(message); break;
            }
            handleMessage (message);
        }

        if (clientConnection.IsClosed) {
            handleDisconnectWhileConnecting();
        }
    }

    private void updateLoggedIn() {
        // No message is read during a scene change, so incoming messages stay queued until the new
        // scene can handle them. Pinging and disconnect detection continue regardless.
        if (!IsSceneChanging) {
            var message = tryReceiveMessage();
            handleMessageLoggedIn(message);
        }

        ping.Update();
        checkDisconnectWhileLoggedIn();
    }

    private void updateStandAlone() {
    }

    /// <summary>
    /// Routes one logged-in message to its typed handler. Null is accepted and ignored, because
    /// updateLoggedIn passes on whatever tryReceiveMessage returned.
    /// </summary>
    private void handleMessageLoggedIn(NetMessage message)
    {
        if (message != null) {
            switch (message.EMessage) {
                case EMessage.GetPlayerData:    handleTypedMessage<PlayerDataMessage>(message, handlePlayerDataMessage); break;
                case EMessage.GetMatchHistory:  handleTypedMessage<GetMatchHistoryMessage_FeCl>(message, handleGetMatchHistory); break;
                case EMessage.GetCollection:   handleTypedMessage<CollectionDataMessage>(message, handleCollectionDataMessage); break;
                case EMessage.GetDeckList:     handleTypedMessage<DeckListDataMessage>(message, handleDeckListDataMessage); break;
                case EMessage.GetDeck:         handleTypedMessage<DeckDataMessage>(message, handleDeckDataMessage); break;
                case EMessage.GetAllDecks:     handleTypedMessage<AllDecksDataMessage>(message, handleGetAllDecksMessage); break;
                case EMessage.SetEquippedDeck: handleTypedMessage<SetEquippedDeckMessage>(message, handleSetEquippedDeckMessage); break;
                case EMessage.GetInventory:   handleTypedMessage<InventoryGetResponse_FeCl>(message, handleGetInventoryMessage); break;
                case EMessage.StartSinglePlayerGame: handleTypedMessage<StartSinglePlayerGameMessage_FeCl>(message, handleStartSinglePlayerGameMessage); break;
                case EMessage.ResumeGame:            handleTypedMessage<ResumeGameMessage_FeCl>(message, handleResumeGameMessage); break;
                case EMessage.EnterMatchmakingQueue: handleTypedMessage<EnterMatchmakingQueue_FeCl>(message, handleEnterMatchmakingQueueMessage); break;
                case EMessage.MatchmakingQueueUpdate: handleTypedMessage<MatchmakingQueueUpdate_FeCl>(message, handleMatchmakingQueueUpdateMessage); break;
                case EMessage.MatchOnDeck: handleTypedMessage<MatchOnDeck_FeCl>(message, handleMatchOnDeckMessage); break;
                case EMessage.MatchOnDeckUpdate: handleTypedMessage<MatchOnDeckUpdate_FeCl>(message, handleMatchOnDeckUpdateMessage); break;
                case EMessage.StartMultiPlayerGame: handleTypedMessage<StartMultiplayerGame_FeCl>(message, handleStartMultiplayerGameMessage); break;
                case EMessage.MatchQueueActivityUpdate: handleTypedMessage<MatchQueueActivityUpdate_FeCl>(message, handleMatchQueueActivityUpdateMessage); break;
                case EMessage.Disconnect:      handleTypedMessage<DisconnectMessage_FeCl>(message, handleDisconnectMessage); break;
                case EMessage.ReconnectOther:  handleTypedMessage<ReconnectOtherMessage_FeCl>(message, handleReconnectOtherMessage); break;
                case EMessage.GameAction:      handleTypedMessage<GameActionMessage_FeCl>(message, handleGameActionMessage); break;
                case EMessage.GameError:       handleTypedMessage<GameErrorMessage_FeCl>(message, handleGameErrorMessage); break;
                case EMessage.GameEvent:       handleTypedMessage<GameEventMessage>(message, handleGameEventMessage); break;
                case EMessage.GameResult:      handleTypedMessage<GameResultMessage_FeCl>(message, handleGameResultMessage); break;
                case EMessage.GameEndTurnPlayerUpdate: handleTypedMessage<GameEndTurnPlayerUpdate_FeCl>(message, handleGameEndTurnPlayerUpdate); break;

                // These two crucible notifications are not handled here. They are added to
                // crucibleNetMessages for later handling.
                case EMessage.CrucibleEventRewardGold:
                case EMessage.CrucibleNodeComplete:
                    crucibleNetMessages.Add(message);
                break;

                case EMessage.UnmakeCard:      handleTypedMessage<UnmakeCard_FeCl>(message, handleUnmakeCardMessage); break;
                case EMessage.MakeCard:        handleTypedMessage<MakeCard_FeCl>(message, handleMakeCardMessage); break;
                case EMessage.PropertyChange:  handleTypedMessage<PropertyChange_FeCl>(message, handlePropertyChangeMessage); break;
                case EMessage.DailyMissionProgressUpdate: handleTypedMessage<DailyMissionProgressUpdate_FeCl>(message, handleDailyMissionProgressUpdate); break;
                case EMessage.DailyMissionsAdded: handleTypedMessage<DailyMissionsAdded_FeCl>(message, handleDailyMissionsAdded); break;
                case EMessage.DailyMissionsRemoved: handleTypedMessage<DailyMissionsRemoved_FeCl>(message, handleDailyMissionsRemoved); break;
                case EMessage.DailyMissionReset: handleTypedMessage<DailyMissionsReset_FeCl>(message, handleDailyMissionsReset); break;
                case EMessage.AchievementProgressUpdate: handleTypedMessage<AchievementProgressUpdate_FeCl>(message, handleAchievementProgressUpdate); break;
                case EMessage.GauntletGetState:  handleTypedMessage<GetGauntletState_FeCl>(message, handleGetGauntletState); break;
                case EMessage.GauntletAction:    handleTypedMessage<GauntletAction_FeCl>(message, handleGauntletAction); break;
                case EMessage.ArenaGetState:     handleTypedMessage<GetArenaState_FeCl>(message, handleGetArenaState); break;
                case EMessage.ArenaAction:       handleTypedMessage<ArenaAction_FeCl>(message, handleArenaAction); break;
                case EMessage.SetPlayerProfileData: handleTypedMessage<SetPlayerProfileDataMessage>(message, handleSetPlayerProfileData); break;
                case EMessage.SetPlayerFlag: handleTypedMessage<SetPlayerFlagMessage>(message, handleSetPlayerFlag); break;
                case EMessage.GuestAccountRegisterPending: handleTypedMessage<GuestAccountRegisterPendingMessage>(message, handleGuestAccountRegisterPending); break;
                case EMessage.GuestAccountRegistered: handleTypedMessage<GuestAccountRegisteredMessage>(message, handleGuestAccountRegistered); break;
                case EMessage.ExitGame: handleTypedMessage<ExitGameMessage_FeCl>(message, handleExitGameMessage); break;
                case EMessage.ResetSaveState: handleTypedMessage<ResetSaveStateMessage>(message, handleResetSaveStateMessage); break;
                case EMessage.GetRanked: handleTypedMessage<GetRankedInfo_FeCl>(message, handleGetRankedInfoMessage); break;
                case EMessage.LinkOAuthProviderBrowserLinked: handleTypedMessage<LinkOAuthProviderBrowserLinked_FeCl>(message,handleLinkOAuthProviderBrowserLinked); break;
                case EMessage.UnlinkOAuthProvider: handleTypedMessage<UnlinkOAuthProvider_FeCl>(message, handleOAuthProviderUnlinked); break;
                case EMessage.PaymentConfig: handleTypedMessage<PaymentConfig_FeCl>(message, m => PaymentHandler.HandlePaymentConfigMessage(m)); break;
                case EMessage.EndBroadcast: handleTypedMessage<EndBroadCast_FeCl>(message, handleEndBroadcastMessage); break;
                case EMessage.SocialAdd: handleTypedMessage<ClientSocial_FeCl>(message, handleClientSocialMessage); break;
                case EMessage.SocialAction: handleTypedMessage<SocialAction_FeCl>(message, handleSocialActionMessage); break;
                case EMessage.SocialNotify: handleTypedMessage<SocialNotify_FeCl>(message, handleSocialNotifyMessage); break;
                case EMessage.QueueChallengeGame: handleTypedMessage<QueueChallengeGame_FeCl>(message, handleQueueChallengeGame); break;
                case EMessage.SocialChallengeUpdate: handleTypedMessage<SocialChallengeStateUpdate_FeCl>(message, handleSocialChallengeStateUpdate); break;
                case EMessage.ClearDeckRecord: handleTypedMessage<ClearDeckRecordMessage>(message, handleClearDeckRecordMessage); break;
                case EMessage.LoginNotification: handleTypedMessage<LoginNotificationMessage_FeCl>(message, handleLoginNotification); break;
                case EMessage.SetOption: handleTypedMessage<SetOptionMessage>(message, handleSetOptionMessage); break;
                case EMessage.DailyMissionClaim: handleTypedMessage<DailyMissionClaimResponse_FeCl>(message, handleDailyMissionClaimMessage); break;
                case EMessage.DailyMissionReroll: handleTypedMessage<DailyMissionRerollResponse_FeCl>(message, handleDailyMissionRerollResponseMessage); break;
                case EMessage.NotificationBroadcast: handleTypedMessage<NotificationBroadcastMessage>(message, handleNotificationBroadcastMessage); break;
                case EMessage.JoinRanked: handleTypedMessage<JoinLeague_FeCl>(message, handleJoinLeagueMessage); break;

                //Responses handled through the response table only.
                case EMessage.Error:
                // These message types are only replies to requests made with a token. The switch
                // skips them, and handleMessage delivers them through the response table.
                case EMessage.LinkOAuthProviderBrowser:
                case EMessage.GetPlayerProfile:
                case EMessage.GetTwitchToken:
                case EMessage.SaveDeck:
                case EMessage.AutoUnmake:
                case EMessage.BuyStoreItem:
                case EMessage.RedeemCode:
                case EMessage.OpenPack:
                case EMessage.OpenWeeklyChest:
                case EMessage.Replay:
                case EMessage.BuyStoreItemWithXsolla:
                case EMessage.BuyStoreItemWithSteam:
                case EMessage.FulfillExternalTxn:
                case EMessage.DraftPick:
                case EMessage.LevelUpRewardClaim:
                case EMessage.MaatRewardClaim:
                case EMessage.SocialFindPlayer:
                    break;

                // Anything not listed above, including pings, acks and settings updates, falls
                // through to the connection-level handler.
                default:                       defaultMessageHandler(message); break;
            }
            handleMessage (message);
        }
    }

    /// <summary>
    /// Runs every logged-in frame. The ConnectFailed check keeps a detected drop from being handled
    /// twice.
    /// </summary>
    private void checkDisconnectWhileLoggedIn() {
        if (clientConnection.IsClosed && ConnectionState != ConnectionState.ConnectFailed) {
            // Elapsed time since the last ping response, clamped at zero, decides between
            // reconnecting and giving up. For example, if the last response was at 10,000 ms and
            // the clock reads 12,500 ms, the 2,500 ms gap is compared with ReconnectExpiry, and a
            // reconnect is attempted only if it is smaller.
            if (Math.Max(0, XTime.Milliseconds - ping.LastReceivedPingResponse) < ReconnectExpiry) {
                XDebug.Log("Detected disconnection while logged in");
                // The state is set before OnDisconnect fires, so subscribers already see the
                // client as disconnected.
                ConnectionState = ConnectionState.ConnectFailed;

                if (OnDisconnect != null) {
                    OnDisconnect();
                }

                // A fresh connection object replaces the closed one before the reconnect login
                // starts.
                clientConnection = new ClientServerConnection(OptionFlags.DoNotMask | OptionFlags.Transmit);
                ConnectAndLogin(LoginParameters.LoginReconnect());
            } else {
                // Too long without a ping response means reconnecting is not tried; the connection
                // is rebooted instead.
                rebootConnection("Abandon reconnect attempt due to receive ping timeout.");
            }
        }
    }

    /// <summary>
    /// Casts message to T and calls handler only if the cast succeeds. A mismatch is reported
    /// through XDebug.Verify and returns false without calling the handler. The switches above
    /// ignore the returned value.
    /// </summary>
    private bool handleTypedMessage<T>(NetMessage message, Func<T, bool> handler) where T : NetMessage {

        bool handled = false;
        T typedMessage = message as T;
        if (XDebug.Verify(typedMessage != null)) {
            handled = handler(typedMessage);
        }
        return handled;
    }

    private bool handleGameSettingsMessage(GameSettingsMessage message) {
        // Null settings are reported and skipped, but the message still counts as handled.
        if (XDebug.Verify(message.GameSettings != null)) {
            GameSettingsHandleInternal.GameSettings = message.GameSettings;
        }
        return true;
    }

    private bool handleGameSettingsChangedMessage(GameSettingsChangedMessage message) {
        if (XDebug.Verify(message.SettingChanged != null)) {
            GameSettingsHandleInternal.ApplyChanges(message.SettingChanged);
        }
        return true;
    }

    /// <summary>
    /// The crash reporter host and environment are refreshed on every settings change, whatever
    /// changed.
    /// </summary>
    private void OnGameSettingsChanged(object sender, SettingsChangedArgs args) {
        GlobalSingleton<ClientCrashReporter>.Instance.SetErrorReportHost(GameSettings.CrashReportHost);
        GlobalSingleton<ClientCrashReporter>.Instance.SetEnvironment(GameSettings.Environment);

        var gameSettings = GameSettings;

        Dictionary<string, DirtyLanguageTableRecord> dirtyLanguageTables = null;

        // A Reset change with an empty path counts as a full reset and triggers every section
        // below.
        foreach (var change in args.Changes) {
            bool resetAll = change.ChangeType == SettingChangedType.Reset && change.Path == string.Empty;
            if (resetAll || change.Path.StartsWith("DisabledGameModes")) {
                //Parse and cache DisabledGameMode hash
                if (disabledMatchTypeStr != GameSettings.DisabledGameModes) {
                    disabledMatchTypeStr = GameSettings.DisabledGameModes;
                    DisabledMatchTypes = new HashSet<MatchType>();
                    if (!string.IsNullOrEmpty(disabledMatchTypeStr)) {
                        // An empty separator array makes String.Split split on whitespace, so the
                        // setting is a space-separated list of MatchType names. Names that fail to
                        // parse are logged and skipped.
                        var mtStrs = disabledMatchTypeStr.Split(new char[] {});
                        foreach (var str in mtStrs) {
                            if (EnumUtil.TryParse(str.Trim(), out MatchType mt)) {
                                DisabledMatchTypes.Add(mt);
                            } else {
                                XDebug.LogWarning("Failed to parse disabled match type: " + str);
                            }
                        }
                    }
                    // An empty set becomes null, so with no disabled modes the field is null
                    // rather than an empty set.
                    if (DisabledMatchTypes.Count == 0) {
                        DisabledMatchTypes = null;
                    }
                }
            }

            // Turning remote game data on marks the English_US tables for download. Turning it off
            // reloads the string tables at once with remote data disabled.
            if (resetAll || change.Path == nameof(gameSettings.RemoteGameDataEnabled)) {
                if (gameSettings.RemoteGameDataEnabled) {
                    DictionaryExtensions.GetOrCreate(ref dirtyLanguageTables)["English_US"] = new DirtyLanguageTableRecord("English_US",
                        gameSettings.English_US_StringTableHash,
                        gameSettings.English_US_WorldStringsHash,
                        gameSettings.English_US_ServerStringsHash);
                } else {
                    Localization.Instance.LoadStringTables(gameSettings.RemoteGameDataEnabled);
                }
            }
            if (resetAll ||
                change.Path == nameof(gameSettings.English_US_StringTableHash) ||
                change.Path == nameof(gameSettings.English_US_WorldStringsHash) ||
                change.Path == nameof(gameSettings.English_US_ServerStringsHash)) {
                
                // Records are keyed by language, so several hash changes in one batch still cause
                // only one download per language, using the latest hashes.
                DictionaryExtensions.GetOrCreate(ref dirtyLanguageTables)["English_US"] = new DirtyLanguageTableRecord("English_US",
                        gameSettings.English_US_StringTableHash,
                        gameSettings.English_US_WorldStringsHash,
                        gameSettings.English_US_ServerStringsHash);
            }
        }

        // Downloads happen only after all changes are read, and only while remote game data is
        // enabled, so a batch that disables it does not fetch anything.
        if (dirtyLanguageTables != null && gameSettings.RemoteGameDataEnabled) {
            foreach (var record in dirtyLanguageTables.Values) {
                Localization.Instance.LoadFromHttp(HttpAccessFactory.Get(), gameSettings.GameDataUrlBase,
                    record.Language, record.BaseHash, record.WorldHash, record.ServerHash, true);
            }
        }

        // Daily rewards are refreshed after every settings change, whether or not any of the
        // checks above matched.
        refreshDailyRewards();
    }

    private bool handlePingMessage(PingMessage_FeCl message) {
        LastReportedPlayerCount = message.Pl;
        // The ping tracker's result is returned as this message's handled flag.
        return ping.Receive(message);
    }

    private bool handleSeqAckMessage(SeqAckMessage message) {
        return netMessageReliableBuffer.Receive(message);
    }

    private bool handleForcedLogout(ForcedLogout message) {
        // Auto-connect is cleared before the disconnect, so it is already off when ForceDisconnect
        // runs.
        AllowAutoConnect = false;
        ForceDisconnect();
        return true;
    }

}

}
