/*
 * Applies server messages to the client's cached player state and keeps dependent systems in step.
 * Each handler checks its message, writes into playerData or into the controller's own properties,
 * and returns true when the message was taken or false when a check failed. Property changes go
 * through a generic cast helper and then PropertyChangeHandler.Activate, so listeners only hear
 * about values that were actually stored. Collection and deck changes re-run validateDecks, and
 * the setDecklist, setCollection and other set helpers are shared by the full player-data refresh
 * and by the single-item messages. Login and reconnect responses move ConnectionState and update
 * the persisted LoginInfo.
 */
using BrisaTec.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static BrisaTec.XDebug;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using SystemInfo = UnityEngine.SystemInfo;
using Random = UnityEngine.Random;

namespace BrisaTec.Ccg
{
    public partial class ClientController : BrisaTec.Util.GlobalSingleton<ClientController>
    {
        // handle property change messages
        private bool handlePropertyChangeMessage<T>(PropertyChange_FeCl baseMessage, ref T value)
        {
            // The cast succeeds only when the message's runtime generic type matches the field
            // type T passed by reference. For example, if Gold is received as
            // PropertyChange_FeCl<int> but the field has another type, the cast yields null.
            var message = baseMessage as PropertyChange_FeCl<T>;

            // On a type mismatch the field keeps its old value and false is returned, so the
            // caller skips its Activate call.
            if (!Verify(message != null))
            {
                return false;
            }

            value = message.Value;

            return true;
        }

        // Server message handlers begin
        // server response after QuickCardTradeRequestd_FeCl
        private bool handleUnmakeCardMessage(UnmakeCard_FeCl message)
        {
            if (!Verify(message != null))
            {
                return false;
            }

            // A negative Count is ignored and the handler still returns true. Because Count is at
            // least zero at this point, the uint cast below cannot wrap.
            if (message.Count >= 0)
            {
                Collection.SetCardCount(message.CardGuid, (uint)message.Count);
                // An unmade card is marked as not new, which is the opposite of the make handler.
                Collection.SetCardIsNew(message.CardGuid, false);
                // Run after the count changes so decks that now need more copies than the
                // collection holds are validated against the new total.
                validateDecks();
            }

            return true;
        }

        // server response after QuickCardTradeRequestd_FeCl
        private bool handleMakeCardMessage(MakeCard_FeCl message)
        {
            if (!Verify(message != null))
            {
                return false;
            }

            // Same guard as the unmake handler: only counts of zero or more are written.
            if (message.Count >= 0)
            {
                Collection.SetCardCount(message.CardGuid, (uint)message.Count);
                // A made card is flagged as new, unlike an unmade one.
                Collection.SetCardIsNew(message.CardGuid, true);
                validateDecks();
            }

            return true;
        }

        // handle property change messages
        private bool handlePropertyChangeMessage(PropertyChange_FeCl message)
        {
            // A null message skips the switch and still reaches the final return true. Only the
            // default case and the failed int casts return false.
            if (Verify(message != null))
            {
                switch (message.Property)
                {
                    case Property.Gold:
                        // The pattern for each simple property is to store the value through the
                        // generic helper and notify only if it was stored.
                        if (handlePropertyChangeMessage(message, ref playerData.Gold))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.Gold);
                        }
                        break;

                    case Property.PveBonusEarnedToday:
                        if (handlePropertyChangeMessage(message, ref playerData.PveBonusEarnedToday))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.PveBonusEarnedToday);
                        }
                        break;

                    case Property.PvpBonusEarnedToday:
                        if (handlePropertyChangeMessage(message, ref playerData.PvpBonusEarnedToday))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.PvpBonusEarnedToday);
                        }
                        break;

                    case Property.PersistentBonusEarnedToday:
                        if (handlePropertyChangeMessage(message, ref playerData.PersistentBonusEarnedToday))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.PersistentBonusEarnedToday);
                        }
                        break;

                    case Property.PersistentBonus:
                        if (handlePropertyChangeMessage(message, ref playerData.PersistentBonus))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.PersistentBonus);
                        }
                        break;

                    case Property.DailyWins:
                        if (handlePropertyChangeMessage(message, ref playerData.DailyWins))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.DailyWins);
                        }
                        break;

                    case Property.Essence:
                        if (handlePropertyChangeMessage(message, ref playerData.Essence))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.Essence);
                        }
                        break;

                    // The Mythril property is kept in the playerData.Premium field.
                    case Property.Mythril:
                        if (handlePropertyChangeMessage(message, ref playerData.Premium))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.Premium);
                        }
                        break;

                    case Property.Experience:                        
                        // Experience is not stored directly. The server's new total is turned into
                        // a delta, and the level logic applies it.
                        var xpMessage = message as PropertyChange_FeCl<int>;
                        if (!Verify(xpMessage != null))
                        {
                            return false;
                        }

                        var oldXP = playerData.Experience;
                        var newXP = xpMessage.Value;
                        // Example: old XP 120 and new XP 150 give xpToAdd = 30. A new total of 150
                        // or less gives zero or a negative value, which changes nothing and
                        // notifies no one.
                        var xpToAdd = newXP - oldXP;

                        if (xpToAdd > 0)
                        {                            
                            // We don't handle player XP level demotion
                            MTSingleton<WorldDatabase>.Instance.AddXpAndCheckPlayerLevel(ref playerData.Level, ref playerData.Experience, ref xpToAdd);

                            // The value reported to listeners is whatever Experience holds after
                            // the level check, not the raw message value.
                            PropertyChangeHandler.Activate(message.Property, playerData.Experience);
                        }
                        break;
                        
                    case Property.Maat:                        
                        var maatMessage = message as PropertyChange_FeCl<int>;
                        if (!Verify(maatMessage != null))
                        {
                            return false;
                        }

                        // Maat is also applied as a delta, but unlike XP a negative delta is
                        // passed on. Example: old 50 and new 40 give maatToAdd = -10.
                        var oldMaat = playerData.Maat;
                        var newMaat = maatMessage.Value;
                        var maatToAdd = newMaat - oldMaat;

                        // A delta of zero skips both the update and the notification.
                        if (maatToAdd != 0)
                        {                            
                            MTSingleton<WorldDatabase>.Instance.AddAndCheckMaat(ref playerData.Maat, ref maatToAdd);

                            PropertyChangeHandler.Activate(message.Property, playerData.Maat);
                        }
                        break;

                    case Property.Emblems:
                        if (handlePropertyChangeMessage(message, ref playerData.Emblems))
                        {
                            PropertyChangeHandler.Activate(message.Property, playerData.Emblems);
                        }
                        break;
                    case Property.RP:
                        {
                            var rpMessage = message as PropertyChange_FeCl<int>;
                            if (!Verify(rpMessage != null))
                            {
                                return false;
                            }

                            // The RP update needs a ranking entry for CurrentSeason. Without one
                            // the message is rejected.
                            if (!Verify(Ranking.HasRanking(PlayerData.Ranking, CurrentSeason)))
                            {
                                return false;
                            }

                            int newRP = rpMessage.Value;

                            // The new RP is written into the first ranking entry, and
                            // OnUpdateRanking is then called so data derived from the ranking is
                            // refreshed.
                            PlayerData.Ranking.Data[0].RP = newRP;
                            PlayerData.OnUpdateRanking();

                            PropertyChangeHandler.Activate(message.Property, newRP);
                        }
                        break;
                    case Property.MMR:
                        {
                            var mmrMessage = message as PropertyChange_FeCl<int>;
                            if (!Verify(mmrMessage != null))
                            {
                                return false;
                            }

                            int newMMR = mmrMessage.Value;

                            // MMR is stored on the ranking object itself, not in a season entry.
                            PlayerData.Ranking.MMR = newMMR;

                            PropertyChangeHandler.Activate(message.Property, newMMR);
                        }
                        break;
                    default:
                        // Properties with no case here are logged and reported as not handled.
                        XDebug.LogWarning("Unhandled property type: {0}", message.Property);
                        return false;
                }
            }

            return true;
        }

        private bool handleDailyMissionProgressUpdate(DailyMissionProgressUpdate_FeCl message)
        {
            if (!Verify(message != null))
            {
                return false;
            }

            // With no daily mission collection loaded, the update is accepted and dropped.
            return HasDailyMissionCollection ? DailyMissionCollection.HandleDailyMissionProgressUpdate(message) : true;
        }

        private bool handleDailyMissionsAdded(DailyMissionsAdded_FeCl message)
        {
            if (!Verify(message != null))
            {
                return false;
            }

            return HasDailyMissionCollection ? DailyMissionCollection.HandleDailyMissionsAdded(message) : true;
        }

        private bool handleDailyMissionsRemoved(DailyMissionsRemoved_FeCl message)
        {
            if (!Verify(message != null))
            {
                return false;
            }

            return HasDailyMissionCollection ? DailyMissionCollection.HandleDailyMissionsRemoved(message) : true;
        }

        private bool handleDailyMissionsReset(DailyMissionsReset_FeCl message)
        {
            if (Verify(playerData != null))
            {
                // The whole daily mission collection is replaced from the message, not merged.
                setDailyMissionCollection(message.DailyMissionStateCollection);

                // The panel is only rebuilt when it is in the scene, so it shows the new
                // collection.
                if (DailyMissionsPanel.Instance.ExistsInScene())
                {
                    DailyMissionsPanel.Instance.Reinitialize();
                }
            }

            return true;
        }

        /*
        * Achievement handlers
        */
        private bool handleAchievementProgressUpdate(AchievementProgressUpdate_FeCl message)
        {
            if (!Verify(message != null))
            {
                return false;
            }

            // Progress updates that arrive before any achievements are loaded are accepted and
            // dropped.
            return AchievementCollection != null ? AchievementCollection.HandleAchievementProgressUpdate(message) : true;
        }


        private bool handleGreetingsMessage(GreetingsMessage message)
        {

            // The event is raised only when the text actually changes, so a repeated identical
            // greeting causes no UI refresh. Every path returns true.
            if (LoginAlert != message.LoginAlert)
            {
                LoginAlert = message.LoginAlert;
                LoginAlertChanged?.Invoke(this, EventArgs.Empty);
            }

            if (ServerAnnouncement != message.ServerAnnouncement)
            {
                ServerAnnouncement = message.ServerAnnouncement;
                ServerAnnouncementChanged?.Invoke(this, EventArgs.Empty);
            }

            return true;
        }

        private bool handleLoginResponseMessage(LoginResponseMessage message)
        {
            // A login response without stored login parameters cannot be matched to a request, so
            // the connection is dropped.
            if (!Verify(loginParams != null))
            {
                Disconnect();
                return false;
            }
            // The result string picks one of four outcomes: a second-factor step, success, a
            // rejected token, or an unknown response that is treated as a failed connection.
            if (string.Compare(message.Result, "Login TFA") == 0)
            {
                ConnectionState = ConnectionState.LoggingInTFA;
            }
            else if (string.Compare(message.Result, "Login OK") == 0)
            {
                // The state is set to LoggedIn before the account fields are filled and before
                // connectAndLoginSuccess runs at the end of this branch.
                ConnectionState = ConnectionState.LoggedIn;

                playerData.AccountId = message.Id;
                setPlayerName(message.Name);
                playerData.Portrait = message.Portrait;
                Verify(message.ReconnectToken != 0, "handleLoginResponseMessage() reconnect token is 0");
                // The reconnect token is stored even if the check above fails. The reconnect
                // handler replaces it after each successful reconnect.
                ReconnectToken = message.ReconnectToken;

                if (!Verify(LoginInfo != null))
                {
                    // If no persisted login info exists, an empty one is created so the fields
                    // below can be written.
                    LoginInfo = new PersistedLoginInfo();

                }

                // Password logins store the typed email, and logins of any other action except
                // token login clear the email.
                if (loginParams.LoginAction == ClientController.LoginParameters.ELoginAction.LoginWithPassword)
                {
                    LoginInfo.Email = loginParams.Email;
                }
                else if (loginParams.LoginAction == ClientController.LoginParameters.ELoginAction.LoginWithToken)
                {
                    // Leave LoginInfo.Email as it is so that the login credentials input shows the email on next launches.
                }
                else
                {
                    LoginInfo.Email = null;
                }

                if (RememberMe)
                {
                    // Each remembered field is written only when it is valid, so a bad value in
                    // the response does not overwrite a good saved one.
                    if (Verify(message.Id.IsValid))
                    {
                        LoginInfo.AccountId = message.Id;
                    }

                    if (Verify(message.Portrait.IsValid))
                    {
                        LoginInfo.Portrait = message.Portrait;
                    }

                    if (Verify(!string.IsNullOrEmpty(message.Name)))
                    {
                        LoginInfo.PlayerName = message.Name;
                    }

                    // Token preference: the token just used for a token login, otherwise the
                    // server's validation token, otherwise the saved token is left as it is.
                    if (loginParams.LoginAction == ClientController.LoginParameters.ELoginAction.LoginWithToken
                        && !string.IsNullOrEmpty(loginParams.Token))
                    {
                        LoginInfo.Token = loginParams.Token;
                    }
                    else if (!string.IsNullOrEmpty(message.ValidationToken))
                    {
                        LoginInfo.Token = message.ValidationToken;
                    }

                    SaveLoginInfo();
                }
                else
                {
                    // Without RememberMe, the saved login data is cleared except for the email.
                    ClearLoginInfoExceptEmail();
                }

                LogToServer(LogLevel.Info, "Graphics Device={0}", SystemInfo.graphicsDeviceName);

                // Called last, after the state, identity and persisted login data are all set.
                connectAndLoginSuccess();
            }
            else if (string.Compare(message.Result, "Login InvalidToken") == 0)
            {
                XDebug.Log("Login InvalidToken");

                // The server will forcibly disconnect us next tick
                // with this status, so just force a clean
                // disconnect now and display a message to the user.
                ConnectionState = ConnectionState.Connected;

                // Delete the invalid token.
                LoginInfo.Token = null;
                // The cleared token is saved at once so the next launch does not retry it.
                SaveLoginInfo();

                // Handle the reconnect attempt failure as if the connection failed.
                connectAndLoginFail(ConnectionState.ConnectFailed, "InvalidToken");
            }
            else
            {
                XDebug.LogError("Unhandled login response {0}", message.Result);
                // Any result string not matched above ends the attempt as a failed connection.
                connectAndLoginFail(ConnectionState.ConnectFailed, "UnexpectedResponse");
            }

            return true;
        }

        private bool handleReconnectResponseMessage(ReconnectResponseMessage message)
        {
            // Reconnect responses are accepted only while a reconnect is in progress. In any other
            // state they are rejected.
            if (!Verify(ConnectionState == ConnectionState.LoggingInReconnect))
            {
                return false;
            }

            if (string.Compare(message.Status, "Reconnect Pending") == 0)
            {
                // Continue waiting.
            }
            else if (string.Compare(message.Status, "Reconnect OK") == 0)
            {
                // Remove any reliable messages that have been acknowledged on the server.
                // This is a simple ack of all messages up to and including the specified
                // ack sequence.
                if (netMessageReliableBuffer.RemoveAcknowledgedReliableMessages(message.AckSeq))
                {
                    // Only reached when the server's ack sequence fits the local reliable buffer.
                    // If it does not, the reconnect fails below with a sequence error.
                    Verify(message.ReconnectToken != 0, "handleReconnectResponseMessage() reconnect token is 0");

                    // Resend unacknowledged reliable messages.
                    netMessageReliableBuffer.ResendUnacknowledgedMessages<ClientServerConnection>(clientConnection);

                    // The state and the new token are set after the resend, once the buffer
                    // matches the server's view.
                    ConnectionState = ConnectionState.LoggedIn;
                    ReconnectToken = message.ReconnectToken;

                    // Clear matchmaking state so we get a forced update from UI.
                    MatchQueueActivityFlags = 0;

                    if (OnReconnectSuccess != null)
                    {
                        // Subscribers receive the raw response message once the connection is back
                        // in the LoggedIn state.
                        OnReconnectSuccess(message);
                    }

                }
                else
                {
                    reconnectFailed("Net message sequence error");
                    return false;
                }
            }
            else
            {
                // Any status other than pending or OK is passed to reconnectFailed as the failure
                // reason.
                reconnectFailed(message.Status);
                return false;
            }

            return true;
        }

        private void setCollection(CardList collection)
        {
            if (Verify(collection != null))
            {
                playerData.Collection = collection;
                // The cached card total is taken from the new list's Count, cast to int.
                playerData.CardsInCollection = (int)collection.Count;
            }
        }

        private void setDecklist(DeckList decklist)
        {
            if (Verify(decklist != null))
            {
                // Retrieved deck ids belong to the old list, so they are cleared before the new
                // list is installed. Decks must then be fetched again.
                playerData.RetrievedDecks.Clear();
                playerData.DeckList = decklist;
                if (playerData.DeckList.Decks != null)
                {
                    foreach (var deck in playerData.DeckList.Decks)
                    {
                        // Each deck in the list is expected to carry a valid Dbid. A failed check
                        // is not acted on here.
                        Verify(deck.Dbid != DBID.Invalid);
                    }
                }
                playerData.CurrentDeck = decklist.Equipped;

                if (decklist.Equipped != DBID.Invalid)
                {
                    // If the equipped deck's contents are not held locally, they are retrieved so
                    // the equipped deck can be used.
                    if (!HasDeck(decklist.Equipped))
                    {
                        RetrieveDeck(decklist.Equipped);
                    }
                }

            }
        }

        private void setInventory(Inventory inventory)
        {
            if (Verify(inventory != null))
            {
                playerData.Inventory = inventory;
            }
        }

        private void setMissionState(MissionState missionState)
        {
            if (Verify(missionState != null))
            {
                playerData.Missions = missionState;
            }
        }

        private void setGauntletState(GauntletState gauntletState)
        {
            if (Verify(gauntletState != null))
            {
                // Fixed up before it is assigned, so playerData only ever holds the processed
                // state.
                gauntletState.PostReceiveFixup();
                playerData.GauntletState = gauntletState;
            }
        }
        private void setArenaState(ArenaState arenaState)
        {
            if (Verify(arenaState != null))
            {
                // Same order as the gauntlet state: fix up first, then store.
                arenaState.PostReceiveFixup();
                playerData.ArenaState = arenaState;
            }
        }

        private void setDailyMissionCollection(SDailyMissionStateCollection collection)
        {
            if (Verify(collection != null))
            {
                // A new wrapper replaces any earlier collection, dropping its state.
                DailyMissionCollection = new CDailyMissionCollection(collection);
            }
        }

        private void setAchievementCollection(List<AchievementState> collection)
        {
            if (Verify(collection != null))
            {
                // Rebuilt from the received list. The previous achievement collection is replaced.
                AchievementCollection = new CAchievementCollection(collection);
            }
        }

        private bool handlePlayerDataMessage(PlayerDataMessage message)
        {
            // Full refresh of the player's state. It is rejected if the data is missing or belongs
            // to another account.
            if (!Verify(message.Data != null))
            {
                return false;
            }

            if (!VerifyWarn(message.Data.AccountId == AccountId))
            {
                return false;
            }

            setPlayerName(message.Data.Name);
            playerData.Email = message.Data.Email;

            // We don't want to set the player portrait to an invalid value.
            if (VerifyWarn(ArtDatabase.Instance.ContainsFraming(message.Data.Portrait)))
            {
                playerData.Portrait = message.Data.Portrait;
            }

            // The warning accepts a level of 0, but the clamp below raises it. Example with a
            // maximum of 50: level 0 becomes 1, and level 60 becomes 50.
            VerifyWarn(message.Data.Level >= 0 && message.Data.Level <= MTSingleton<WorldDatabase>.Instance.MaxPlayerLevel);

            playerData.Difficulty = message.Data.Difficulty;
            playerData.Level = Mathf.Clamp(message.Data.Level, 1, MTSingleton<WorldDatabase>.Instance.MaxPlayerLevel);
            playerData.Experience = message.Data.Experience;
            playerData.Maat = message.Data.Maat;
            playerData.Ranking = message.Data.Ranking;
            playerData.Gold = message.Data.Gold;
            playerData.Premium = message.Data.Premium;
            playerData.Emblems = message.Data.Emblems;
            playerData.WeeklyChestSeed = message.Data.WeeklyChestSeed;
            playerData.WeeklyChestLastOpen = message.Data.WeeklyChestLastOpen;
            playerData.WeeklyChestEnergyTimestamp = message.Data.WeeklyChestEnergyTimestamp;
            playerData.LastBonusRefreshTime = message.Data.LastBonusRefreshTime;
            playerData.PveBonusEarnedToday = message.Data.PveBonusEarnedToday;
            playerData.PvpBonusEarnedToday = message.Data.PvpBonusEarnedToday;
            playerData.PersistentBonusEarnedToday = message.Data.PersistentBonusEarnedToday;
            playerData.PersistentBonus = message.Data.PersistentBonus;
            playerData.Essence = message.Data.Essence;

            playerData.CardsInCollection = message.Data.CardsInCollection;

            playerData.Flags = message.Data.Flags;
            playerData.CardCompletion = message.Data.CardCompletion;

            playerData.GuestRegisterToken = message.Data.GuestRegisterToken;

            // puzzle-race-related data
            playerData.InProgressGuid = message.Data.InProgressGuid;
            playerData.InProgressPuzzleGuid = message.Data.InProgressPuzzleGuid;
            playerData.PuzzleProgress = message.Data.PuzzleProgress;

            playerData.ClaimedLevelRewards = message.Data.ClaimedLevelRewards;
            playerData.ClaimedMaatRewards = message.Data.ClaimedMaatRewards;

            playerData.StoreSkuToLimitedOfferData = message.Data.StoreSkuToLimitedOfferData;

            // Hints and UserSettings fall back to new objects, so later code never sees them as
            // null. OnReceive then runs on whichever settings object was stored.
            playerData.Hints = message.Data.Hints != null ? message.Data.Hints : new SHints();

            playerData.FavoriteCard = message.Data.FavoriteCard;
            playerData.FavoriteCardback = message.Data.FavoriteCardback;
            playerData.DailyWins = message.Data.DailyWins;
            playerData.UserSettings = message.Data.UserSettings!=null?message.Data.UserSettings: new UserSettings();
            playerData.UserSettings.OnReceive();

            // If modifiers are missing, the previous ones are kept.
            if (VerifyWarn(message.Data.PlayerModifiers != null))
            {
                playerData.PlayerModifiers = message.Data.PlayerModifiers;
            }

            // Transfer player's decklist and collection
            if (message.Data.DeckList != null)
            {
                setDecklist(message.Data.DeckList);
            }

            if (message.Data.Collection != null)
            {
                setCollection(message.Data.Collection);
            }

            if (message.Data.Inventory != null)
            {
                setInventory(message.Data.Inventory);
            }

            if (message.Data.Missions != null)
            {
                setMissionState(message.Data.Missions);
            }

            if (message.Data.GauntletState != null)
            {
                setGauntletState(message.Data.GauntletState);
            }

            if (message.Data.DailyMissionStateCollection != null)
            {
                setDailyMissionCollection(message.Data.DailyMissionStateCollection);
            }

            if (message.Data.AchievementStateCollection != null)
            {
                setAchievementCollection(message.Data.AchievementStateCollection);
            }

            if (message.Data.MatchHistory != null)
            {
                playerData.MatchHistory = message.Data.MatchHistory;
                // A new match history is also passed to the social manager.
                updatePlayerDataMatchHistory();
            }

            playerData.PlayerSurvey = message.Data.PlayerSurvey;
            playerData.PlayStats = message.Data.PlayStats;

            playerData.UnlockedPlayerPortraits = message.Data.UnlockedPlayerPortraits;

            playerData.UnlockedCardbacks = message.Data.UnlockedCardbacks;

            playerData.LinkedOAuthProviders = message.Data.LinkedOAuthProviders;

            // This flag is only ever set to true here. A guest refresh does not clear it.
            if (!playerData.IsGuestAccount)
            {
                HasRegisteredLoggedIn = true;
            }

            // Runs after every field has been assigned, so listeners see the complete refreshed
            // state.
            onPlayerDataReset();

            return true;
        }

        private void setPlayerName(string name)
        {
            // A null or empty name is ignored, so playerData and the crash reporter both keep the
            // last good name.
            if (VerifyWarn(!string.IsNullOrEmpty(name)))
            {
                playerData.Name = name;
                GlobalSingleton<ClientCrashReporter>.Instance.SetUsername(name);
            }
        }

        private void updatePlayerDataMatchHistory()
        {
            // Used after either of the two places that assign MatchHistory.
            if (!Verify(playerData != null && playerData.MatchHistory != null))
            {
                return;
            }

            GlobalSingleton<ClientSocialManager>.Instance.ProcessMatchHistory(playerData.MatchHistory);
        }

        private bool handleGetMatchHistory(GetMatchHistoryMessage_FeCl message)
        {
            // Histories for other accounts are ignored, but the message still counts as handled.
            if (message.Account == AccountId)
            {
                if (Verify(message.MatchHistory != null))
                {
                    playerData.MatchHistory = message.MatchHistory;
                    updatePlayerDataMatchHistory();
                }
            }

            return true;
        }

        private bool handleCollectionDataMessage(CollectionDataMessage message)
        {
            if (!Verify(message.Collection != null))
            {
                return false;
            }

            // The null check above ensures that setCollection's own check passes.
            setCollection(message.Collection);

            return true;
        }


        private bool handleDeckListDataMessage(DeckListDataMessage message)
        {
            if (!Verify(message.DeckList != null))
            {
                return false;
            }

            setDecklist(message.DeckList);

            // Logged after setDecklist, so it reports the newly equipped deck.
            XDebug.Log("updateLoggedIn(): Received GetDeckList. Equipped:({0}[{1}]).",
                playerData.DeckList.Equipped,
                playerData.DeckList.GetDeckName(playerData.DeckList.Equipped));

            return true;
        }

        private bool handleDeckDataMessage(DeckDataMessage message)
        {
            if (!Verify(message.Deck != null))
            {
                return false;
            }

            // Bail if the deck list is not yet updated
            if (!Verify(playerData.DeckList != null))
            {
                return false;
            }

            XDebug.Log("updateLoggedIn(): Received GetDeck. Equipped:({0}[{1}]). Deck:({2})",
                playerData.DeckList.Equipped,
                playerData.DeckList.GetDeckName(playerData.DeckList.Equipped),
                message.Deck.Dbid);


            // Set the deck
            playerData.SetDeck(message.Deck);
            // Recorded after storing. This set is cleared whenever setDecklist installs a new
            // list.
            playerData.RetrievedDecks.Add(message.Deck.Dbid);

            return true;
        }

        private bool handleGetAllDecksMessage(AllDecksDataMessage message)
        {
            if (!Verify(message != null))
            {
                return false;
            }

            // A message without decks is rejected without a check failure.
            if (message.Decks == null)
            {
                return false;
            }

            // Bail if the deck list is not yet updated
            if (!Verify(playerData.DeckList != null))
            {
                return false;
            }

            XDebug.Log("updateLoggedIn(): Received GetAllDecks.");

            if (message.Decks != null)
            {
                foreach (var deck in message.Decks)
                {
                    // Each deck is stored and marked as retrieved in the same way as the
                    // single-deck message.
                    playerData.SetDeck(deck);
                    playerData.RetrievedDecks.Add(deck.Dbid);
                }
            }

            return true;
        }

        private bool handleSetEquippedDeckMessage(SetEquippedDeckMessage message)
        {
            if (playerData.DeckList == null)
            {
                return false;
            }

            // Only the equipped id changes here. Unlike setDecklist, the deck's contents are not
            // fetched when they are missing locally.
            playerData.DeckList.Equipped = message.DeckId;

            return true;
        }

        private bool handleClearDeckRecordMessage(ClearDeckRecordMessage message)
        {
            if (!Verify(playerData.DeckList != null))
            {
                return false;
            }

            if (!Verify(playerData.DeckList.Decks != null))
            {
                return false;
            }

            // Each guard rejects the message before GetDeck is called on an empty or missing list.
            if (!Verify(playerData.DeckList.Decks.Count > 0))
            {
                return false;
            }

            var deck = GetDeck(message.DeckId);

            // Bail if deck data does not exist locally
            if (!Verify(deck != null))
            {
                return false;
            }

            // Only the win/loss record is cleared. The deck itself stays in place.
            deck.Record = null;

            return true;
        }

        private bool handleLoginNotification(LoginNotificationMessage_FeCl message)
        {
            // Keep track of last notification cookie given
            if (Verify(message.LoginNotificationDataGuid.IsValid))
            {
                LoginNotificationGuid = message.LoginNotificationDataGuid;
            }

            return true;
        }

        private bool handleDailyMissionClaimMessage(DailyMissionClaimResponse_FeCl message)
        {
            // Every path returns true. Claim responses that arrive with no collection loaded are
            // dropped.
            if (Verify(message != null) && HasDailyMissionCollection)
            {
                ClientController.Instance.DailyMissionCollection.HandleDailyMissionClaimResponse(message);
            }

            return true;
        }

        // Server message handlers end
    }
}
