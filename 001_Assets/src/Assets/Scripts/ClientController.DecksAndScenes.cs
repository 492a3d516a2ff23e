/*
 * Manages the player's decks, the gauntlet and arena state, and scene and menu transitions,
 * including filling CombatSceneParameters before the combat scene loads. Most operations have two
 * paths. In stand-alone mode, or when loadLocal() reports true, they read and write
 * LocalPlayerSave and playerData directly and usually call the callback right away. Online, they
 * register a response handler, send a net message carrying the callback id, and run the caller's
 * callback when the reply arrives. Every scene change goes through LoadScene, which fades out
 * first, and loadSceneAfterFadeOut, which clears callbacks, the scene stack entry and the menu
 * state before handing the asset path to Unity.
 */
using BrisaTec.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = BrisaTec.XDebug;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

namespace BrisaTec.Ccg
{
	public partial class ClientController : GlobalSingleton<ClientController>
	{
		/// <summary>
		/// Reports false at once for an invalid id. When local data is loaded, it answers from the
		/// retrieved-deck set. Otherwise it fetches the deck list first and then requests the
		/// single deck.
		/// </summary>
		public void RetrieveDeck(DBID deckId, Action<bool> onRetrieveDeck = null)
		{
			if (!XDebug.Verify(deckId != DBID.Invalid))
			{
				if (onRetrieveDeck != null) onRetrieveDeck(false);
				return;
			}

			// try local
			if (loadLocal()) { if (onRetrieveDeck != null) onRetrieveDeck(HasDeck(deckId)); return; }

			// retrieve deck list
			getDeckListAndDo(() =>
			{
				if (XDebug.Verify(HasDecklist))
				{
					// get Deck and store result
					retrieveDeckHasDecklist(deckId, onRetrieveDeck);
				}
				else if (onRetrieveDeck != null) onRetrieveDeck(false);
			});
		}

		/// <summary>
		/// Requests every deck the player does not yet hold. The callback gets true when all decks
		/// end up retrieved, and it may be null.
		/// </summary>
		void getAllDecksHasDecklist(Action<bool> onRetrieveDecks = null)
		{
			if (!XDebug.Verify(IsLoggedIn)) { if (onRetrieveDecks != null) { onRetrieveDecks(false); } }

            // If every deck in the list is already retrieved, the result is true and no message is
            // sent.
            if (HasAllDecks) { if (onRetrieveDecks != null) { onRetrieveDecks(true); } return; }

            var getAllDecksMessage = new GetAllDecksMessage(RegisterMessageHandler(this, (NetMessage msg, ResponseTable.CallbackContext issuetime) =>
            {
                if(onRetrieveDecks != null)
                {
                    bool hasAllDecks = HasAllDecks || ((msg as AllDecksDataMessage) != null); //use the message output directly to avoid the one frame delay
                    onRetrieveDecks(hasAllDecks);
                }
            }));
            // The request lists every deck id already retrieved in Known.
            foreach (var stored in PlayerData.RetrievedDecks)
                getAllDecksMessage.Known.Add(stored);
            Send(getAllDecksMessage);
        }

        /// <summary>
        /// Uses the same local-first pattern as RetrieveDeck. Online, the deck list must arrive
        /// before the all-decks request, because HasAllDecks and the Known list both depend on it.
        /// </summary>
        public void RetrieveAllDecks(Action<bool> onRetrieveDecks = null)
		{
			if (loadLocal()) { if (onRetrieveDecks != null) onRetrieveDecks(HasAllDecks); return; }

			getDeckListAndDo(() =>
			{
				if (!XDebug.Verify(HasDecklist))
				{
					if (onRetrieveDecks != null) onRetrieveDecks(false);
					return;
				}

				getAllDecksHasDecklist(onRetrieveDecks);
			});
		}

        /// <summary>
        /// A deck with no digest in the list counts as usable. Only a digest that exists and is not
        /// equippable makes this false. Without a deck list the result is always false.
        /// </summary>
        public bool IsDeckUsable(DBID deckId)
        {
			if(!XDebug.Verify(HasDecklist))
				return false;
			var digest = DeckDigests.Find(ii => ii.Dbid == deckId);
			return digest == null || digest.IsEquippable;
        }

		public bool IsEquippedDeckUsable
		{
			get
			{
				DeckDigest equipped = EquippedDigest;
				if (equipped == null) return false;
				return equipped.IsEquippable;
			}
		}

		/// <summary>
		/// Only checks whether the deck list has an entry. The deck's contents may still be
		/// missing, which HasDeck tracks.
		/// </summary>
		public bool HasDigest(DBID deckId)
		{
			return DeckList != null && DeckList.FindIndex(deckId) >= 0;
		}

		public bool HasDeck(DBID deckId)
		{
			return playerData.RetrievedDecks.Contains(deckId);
		}

		public bool HasAllDecks
		{
			get
			{
				// A missing list or Decks collection means false. An empty Decks collection falls
				// through the loop and gives true.
				if (playerData.DeckList == null || playerData.DeckList.Decks == null)
					return false;
				foreach (var deck in playerData.DeckList.Decks)
				{
					if (!playerData.RetrievedDecks.Contains(deck.Dbid))
						return false;
				}
				return true;
			}
		}

		public void RetrievePlayerModifiers()
		{
			if (loadLocal()) return;

			Debug.LogError("RetrievePlayerModifiers: NYI");
		}

		/// <summary>
		/// Stand-alone decks are created through the save file. Online, the deck exists only in
		/// memory with DBID.Invalid and the current time as its timestamp, and nothing is sent
		/// until SaveDeck.
		/// </summary>
		public Deck CreateDeck(string name)
		{
			if (IsStandAlone)
                return LocalPlayerSave.CreateDeck(name);
			else
			{
                var deck = new Deck(DBID.Invalid, name, Globals.NewDeckArt, new DeckCardback(), 0, XTime.Seconds, 0, DeckFlags.None, GUID.Invalid, GUID.Invalid, 0);
                deck.CheckDefaultEquippedPlayerModifiers();
                return deck;
			}
		}

		public bool CopyDeck(int index, string name)
		{
			// Succeeds when the save returns a non-negative index.
			if (IsStandAlone)
				return LocalPlayerSave.CopyDeck(index, name) >= 0;

			Debug.LogError("CopyDeck: NYI");
			return false;
		}

		// SaveDeck will save the Deck object. This is typically called as a API to support building and editing decks from the UI.
		public void SaveDeck(Deck deck, Action onComplete = null)
		{
			// Stand-alone order matters: validate against the collection and relics, stamp the
			// time, store the deck in the save, persist it including the mob flag, and then mark
			// it retrieved. onComplete runs synchronously here.
			if (IsStandAlone)
			{
				deck.Validate(Collection, UnlockedRelics, IsMob, GameSettings);

				deck.LastModified = XTime.Seconds;

				LocalPlayerSave.SaveDeck(deck);

				SaveLocal(true);

				// store deck in library
				playerData.RetrievedDecks.Add(deck.Dbid);
				if (onComplete != null) onComplete();
			}

			else if (XDebug.Verify(deck != null))
			{
				// handle online save
				var callbackId = RegisterMessageHandler(this, (NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext) => {
					// LastEditedDeck changes only for a SaveDeck reply that carries a valid id.
					// onComplete still runs for any other or null reply.
					if (untypedMessage != null && untypedMessage.EMessage == EMessage.SaveDeck)
					{
						var message = untypedMessage as SaveDeckMessage_FeCl;
						if (XDebug.Verify(message != null && message.DeckId != DBID.Invalid))
						{
							LastEditedDeck = message.DeckId;
						}
					}

					if (onComplete != null) onComplete();
				});
				Send(new SaveDeckMessage_ClFe(callbackId, deck));
			}
		}

		/// <summary>
		/// Does nothing online. Stand-alone, it copies playerData into the save before writing, so
		/// in-memory edits reach disk.
		/// </summary>
		public void SaveLocal(bool saveMob = false, bool triggerUpdate = true)
		{
			if (IsStandAlone)
			{
				if (XDebug.Verify(playerData != null))
					playerData.WriteToPlayerSave(LocalPlayerSave);

				if (LocalPlayerSave != null)
				{
					LocalPlayerSave.Save(saveMob);
					// Pushes playerData through MessageHandler as a PlayerDataMessage with id 0,
					// so listeners refresh as if the data came from the server.
					if (triggerUpdate) MessageHandler.Activate(new PlayerDataMessage(0, playerData));
				}
            }
		}

		/// <summary>
		/// Always returns true. Online, the deck is removed from the local list right after
		/// sending, without waiting for a reply.
		/// </summary>
		public bool DeleteDeck(DBID deckId)
		{
			if (IsStandAlone)
			{
				LocalPlayerSave.DeleteDeck(deckId);
			}
			else if (XDebug.Verify(deckId != DBID.Invalid))
			{
                Send(new DeleteDeckMessage(deckId));
                if (PlayerData.DeckList != null)
                {
                    PlayerData.DeckList.Remove(deckId);
                }
			}

			return true;
		}

		// SetEquippedDeck can be used to directly set which deck is used
		public bool SetEquippedDeck(DBID deckId)
		{
			// An invalid id, a failed check, or a deck missing from the online list all end in
			// false.
			if (deckId != DBID.Invalid)
            {
                if (IsStandAlone)
                {
                    if (XDebug.Verify(LocalPlayerSave != null))
                    {
                        // The return value comes from the save, but playerData and LastEditedDeck
                        // are updated and saved whatever that result is.
                        bool result = LocalPlayerSave.SetEquippedDeck(deckId);
                        playerData.DeckList.Equipped = deckId;
                        SaveLocal();
						LastEditedDeck = deckId;
						return result;
                    }
                }
                else
                {
                    if (XDebug.Verify(playerData.DeckList != null && playerData.DeckList.Decks != null))
                    {
                        if ((deckId == DBID.Invalid) || playerData.DeckList.HasDeck(deckId))
                        {
                            playerData.DeckList.Equipped = deckId;
							LastEditedDeck = deckId;
							Send(new SetEquippedDeckMessage(0, deckId));
                            // Equipping a deck whose contents were never fetched also requests
                            // them, so the equipped deck becomes available.
                            if (!playerData.RetrievedDecks.Contains(deckId))
                            {
                                XDebug.Log("SetEquippedDeckIndex(): Send GetDeckMessage({0}).", deckId);
                                Send(new GetDeckMessage(deckId));
                            }
                            return true;
                        }
                    }
                }
            }

              return false;
		}

		public void ClearDeckRecord(Deck deck, Action<DBID> onComplete = null)
		{
			// Requires a deck that already has an id. Otherwise no callback is made.
			if (!XDebug.Verify(deck != null && deck.Dbid != DBID.Invalid))
				return;

			if (IsStandAlone)
			{
				deck.Record = null;
				LocalPlayerSave.SaveDeck(deck);
				SaveLocal(true);

				if (onComplete != null) onComplete(deck.Dbid);
			}
			else
			{
				var callbackId = RegisterMessageHandler(this, (NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext) => {
					var deckId = DBID.Invalid;
					// If the reply is missing or of another type, the callback receives
					// DBID.Invalid.
					if (untypedMessage != null && untypedMessage.EMessage == EMessage.ClearDeckRecord)
					{
						var message = untypedMessage as ClearDeckRecordMessage;
						if (XDebug.Verify(message != null))
						{
							deckId = message.DeckId;
						}
					}

					if (onComplete != null) onComplete(deckId);
				});
				Send(new ClearDeckRecordMessage(callbackId, deck.Dbid));
			}
		}

		/// <summary>
		/// Returns true only on the local path, where the callback is deferred to the end of the
		/// frame. Online, it returns false even though the callback runs later once a valid reply
		/// stores GauntletState. If the player is not logged in, nothing is sent and the callback
		/// never runs.
		/// </summary>
		public bool RetrieveGauntletState(Action callback)
		{
			if (!XDebug.Verify(callback != null))
				return false;

			if (loadLocal())
			{
				this.DoAtEndOfFrame(() => callback());
				return true;
			}

			if (XDebug.Verify(IsLoggedIn))
			{
				var callbackId = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) =>
				{
					var response = untypedResponse as GetGauntletState_FeCl;
					if (XDebug.Verify(response != null))
					{
						playerData.GauntletState = response.GauntletState;
						callback();
					}
				});
				Send(new GetGauntletState_ClFe(callbackId));
			}

			return false;
		}

		/// <summary>
		/// Always returns false. The callback runs only after a GetArenaState_FeCl reply has been
		/// stored in playerData.
		/// </summary>
		public bool RetrieveArenaState(Action callback)
		{
			if (!XDebug.Verify(callback != null))
				return false;

			var callbackId = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) =>
			{
				var response = untypedResponse as GetArenaState_FeCl;
				if (XDebug.Verify(response != null))
				{
					playerData.ArenaState = response.ArenaState;
					callback();
				}
			});
			Send(new GetArenaState_ClFe(callbackId));

			return false;
		}

		public void ClearSceneStack()
		{
			clearCallbacks();
			while (!sceneStack.IsEmpty()) 
				sceneStack.Pop();
		}

		public void ResetPanelStack()
		{
			this.PanelStack.Clear();
		}

        /// <summary>
        /// If this actor's modal state is already active, it is only unsuppressed, so its existing
        /// close action stays in place. Otherwise the close action pops the panel and everything
        /// above it on MainMenu2, or, when no MainMenu2 exists, runs closeAction.
        /// </summary>
        public static void SetModalStateForPanel(EPanel panel, ModalState modalState, MonoBehaviour actor, bool pushed, Action closeAction = null)
        {
            if (ModalStates.Instance.IsActive(modalState, actor))
            {
                ModalStates.Instance.Unsuppress(modalState, actor);
                return; //keep old shortcuts for lists of things
            }

            ModalStates.Instance.Set(modalState, actor, () =>
            {
                if (MainMenu2.IsInstantiated)
                {
                    //we want to force everything above this the close, so set forceAll true
	                MainMenu2.Instance.PopPanel(panel,
		                true);
                }
                else
                {
                    if (closeAction != null)
                        closeAction();
                }
            });
        }

        /// <summary>
        /// A panel that was covered, rather than popped, keeps a suppressed state that
        /// SetModalStateForPanel can unsuppress later.
        /// </summary>
        public static void ClearOrSuppressModalStateForPanel(ModalState modalState, MonoBehaviour actor, bool popped)
        {
            if(popped)
                ModalStates.Instance.Clear(modalState, actor);
            else
                ModalStates.Instance.Suppress(modalState, actor);
        }

		public void ResetMenuState()
		{
			// NOTE: ModalStates has to be reset BEFORE the panelstack
			ModalStates.Instance.HardReset();
			ResetPanelStack();
		}

		/// <summary>
		/// The scene stack is emptied before LoadLastScene. Pop therefore yields null, currentScene
		/// becomes null, and MainMenu2 loads.
		/// </summary>
		public void LoadMainMenu()
		{
			ClearGameId();
			ResetMenuState();
			ClearSceneStack();
			LoadLastScene();
		}

		public bool IsCurrentScene(string scene)
		{
			// The comparison ignores case, so "mainmenu2" matches an active scene named
			// "MainMenu2".
			return string.Compare(UnitySceneManager.GetActiveScene().name, scene, true) == 0;
		}

		public void LoadScene(string scene)
		{
			// IsSceneChanging stays true until OnSceneLoaded clears it at the end of the frame
			// after the load.
			IsSceneChanging = true;

			if (FullScreenOverlay.IsInstantiated)
			{
				FullScreenOverlay.Instance.FadeOutScene(() => { loadSceneAfterFadeOut(scene); });
			}
			else
			{
				loadSceneAfterFadeOut(scene);
			}
		}

		void loadSceneAfterFadeOut(string scene)
		{
			//cleanup up the game callbacks
			clearCallbacks();

			// NOTE: Need to remove from stack before becoming the root because of assumptions used in both
			// LoadLastScene and SceneStack.Remove... most minimal change is to simply reverse the order of these operations
			sceneStack.Remove(scene);

			// BeforeSceneLoad fires after the stack change and before the menu reset, so handlers
			// still see the old menu state.
			if (BeforeSceneLoad != null)
				BeforeSceneLoad(this, new SceneLoadArgs(scene));

			// reset modal and panel stack states on scene laod
			// NOTE: ModalStates has to be reset BEFORE the panelstack
			ResetMenuState();

			// Scenes load by asset path. If the lookup returns nothing, Unity is never asked to
			// load.
			var sceneAssetPath = AssetBundleLoader.Instance.GetSceneAssetPathForScene(scene);
			if (XDebug.Verify(!string.IsNullOrEmpty(sceneAssetPath)))
				UnitySceneManager.LoadScene(sceneAssetPath);
		}

		public void LoadLastScene()
		{
			// A null pop means the stack was empty, and the fallback is MainMenu2.
			var last = sceneStack.Pop();
			if (last != null)
			{
				currentScene = last;
				LoadScene(last.Scene);
			}
			else
			{
				currentScene = null;
				LoadScene("MainMenu2");
			}
		}

		/// <summary>
		/// With an SGame, typically a replay, every combat parameter is set from the arguments.
		/// Without one, the GameSetup that SetGameSetup stored earlier is used. Either way a
		/// GameSetup must exist, or the method returns false.
		/// </summary>
		bool loadCombatScene(string subscene, object sceneval, SGame sgame, GameHistory history, DBID pov, ReplayType replayType = ReplayType.Live, ReplaySpeed replaySpeed = ReplaySpeed.Original, int targetGameActionIndex = -1, int replayToTurn = -1, bool ignoreChecksums = false)
		{
			var combatSceneParam = CombatSceneParameters.GetOrCreateInstance();

			if (sgame != null && sgame.GameSetup != null)
			{
				SetGameId(sgame.GameSetup.id, replayType);
				combatSceneParam.SGame = sgame;
				combatSceneParam.History = history;
				combatSceneParam.ReplayType = replayType;
				combatSceneParam.ReplaySpeed = replaySpeed;
				combatSceneParam.TargetGameActionIndex = targetGameActionIndex;
				combatSceneParam.ReplayToTurn = replayToTurn;
				combatSceneParam.IgnoreChecksums = ignoreChecksums;
				combatSceneParam.GameSetup = sgame.GameSetup;
				// getPlayerIndex results below zero are clamped to 0, so an unmatched pov views
				// the game as the first player.
				combatSceneParam.PlayerIndex = Math.Max(0, getPlayerIndex(sgame.GameSetup, pov));
			}

			var gameSetup = GetGameSetup();
			if (!XDebug.Verify(gameSetup != null)) return false;
            if (InMatchQueue)
            {
                //handling so client side handles matches may show up that we haven't accepted yet
                //also handles client disregarding a friendly match
                if (MatchOnDeckGameId.IsValid && MatchOnDeckGameId == gameSetup.id)
                    ClearMatchMakingData();
                else if (!GameSetup.IsSinglePlayerFromMatchType(gameSetup.MatchType) && replayType == ReplayType.Live)
                {
                    CancelMatchQueue();
                    Challenge challenge;
                    Challenger us;
                    if (GetActiveChallengeState(out challenge, out us))
                    {
                        if(challenge != null)
                            ClientSocialManager.Instance.CancelChallenge(challenge.MatchGroupId);
                        if (us != null && us.Accepted)
                            ClientSocialManager.Instance.DeclineChallenge(us.Other.AccountId);
                    }
                }
            }

			// Records which MainMenu2 subscene and value to return to after combat, then switches
			// to the combat scene.
			sceneStack.SetSubscene("MainMenu2", subscene, sceneval);
			LoadCombatScene();
			return true;
		}

		public bool LoadCombatScene(string subscene, object sceneval = null, SGame sgame = null, GameHistory history = null)
		{
			return loadCombatScene(subscene, sceneval, sgame, history, AccountId);
		}
				
		void loadCombatScene(GameSetup gameSetup, string subscene, object sceneval, int playerIndex)
		{
			// The index must fall inside players and SetGameSetup must succeed. The chosen
			// player's id then becomes the point of view. sgame is null, so the parameters
			// SetGameSetup wrote are kept.
			if (XDebug.Verify(gameSetup != null && gameSetup.players != null && playerIndex < gameSetup.players.Count && SetGameSetup(gameSetup, -1, playerIndex)))
			{
                loadCombatScene(subscene, sceneval, null, null, gameSetup.players[playerIndex].id);
			}
		}

		// Create with the SGame
		public bool LoadCombatSceneReplay(string subscene, object sceneval, SGame sgame, GameHistory history, DBID pov, ReplayType replayType, ReplaySpeed replaySpeed = ReplaySpeed.Original, int targetGameActionIndex = -1, int replayToTurn = -1, bool ignoreChecksums = false)
		{
			return loadCombatScene(subscene, sceneval, sgame, history, pov, replayType, replaySpeed, targetGameActionIndex, replayToTurn, ignoreChecksums);
		}

		public void LoadCombatScene()
		{
			// Music fades out over MusicFadeOutTime, and the ambient loop stops if one exists.
			GlobalSingleton<AudioData>.Instance.MusicController.Stop(GlobalSingleton<AudioData>.Instance.MusicFadeOutTime);
			GlobalSingleton<AudioData>.Instance.UiHomeScreenAmbient?.Stop(Moona.MUtil.StopMode.Immediately, GlobalSingleton<AudioData>.Instance.MusicFadeOutTime);
			gameState = GameState.InGame;
			LoadScene("combat");
		}

		public bool ReloadCombatScene(ReplayType replayType, SGame sgame, GameHistory history, DBID pov, int targetGameActionIndex = -1)
		{
			// Only reloads an already running combat scene. The controller is deactivated before
			// the parameters are replaced.
			if (!XDebug.Verify(CombatSceneParameters.IsInstantiated))
				return false;
			if (!XDebug.Verify(gameState == GameState.InGame))
				return false;

			if (!XDebug.Verify(sgame != null && sgame.GameSetup != null))
				return false;

			GameController.IsActive = false;

			var combatSceneParam = CombatSceneParameters.Instance;
			combatSceneParam.ReplayType = replayType;
			combatSceneParam.SGame = sgame;
			combatSceneParam.History = history;
			combatSceneParam.GameSetup = sgame.GameSetup;
			combatSceneParam.PlayerIndex = Math.Max(0, getPlayerIndex(sgame.GameSetup, pov));
			// A negative target means the end of the history. For example, -1 with a 40-action
			// history gives 40, and with no history it gives 0.
			combatSceneParam.TargetGameActionIndex = targetGameActionIndex < 0 ? history != null ? history.Count : 0 : targetGameActionIndex;

			LoadScene("combat");
			return true;
		}

		public void EndCombat()
        {
            // Online, leaving the game server is the whole step. Stand-alone, a finished game
            // updates the crucible run only when the current node index is valid and the game is
            // that node's SGame.
            if (!IsStandAlone)
            {
                // On live games we disconnect from game server to let matchmaking know that the game is over.
                // They will then mail the result, which we pick up as a Notify "GameOver" message.
                SendExitGame();
            }
            else if (IsStandAlone && GameController.IsInstantiated)
            {
                var sgame = GameController.Instance.SGame;
                loadLocal();
                if (LocalPlayerSave.CrucibleState != null && 
                    LocalPlayerSave.CrucibleState.Nodes.IsValidIdx(LocalPlayerSave.CrucibleState.CurrentNodeId) &&
                    (sgame.GameId == LocalPlayerSave.CrucibleState.CurrentSGameId))
                {
                    var crucibleCopy = new SCrucible(crucibleContext, LocalPlayerSave.CrucibleState);
                    crucibleCopy.OnSGameEnd(sgame);
                    SaveLocal();
                }
            }
		}

		void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
		{
            // Deferred to the end of the frame. Subscribers to AfterSceneStarted run once and are
            // then cleared, so each registration covers a single scene load.
            this.DoAtEndOfFrame(() => {
                AfterSceneStarted?.Invoke(this, EventArgs.Empty);
                AfterSceneStarted = null;
                IsSceneChanging = false;
            });
		}

		public void ShowCardCollection()
		{
			RetrieveCollection(untypedMessage =>
			{
				if (HasCollection)
                {
                    CardCollectionUi.ShowCardCollection(Collection);
                }
			});
		}

		/// <summary>
		/// Path cards need an unlocked relic, and other cards need at least one copy in the
		/// collection. Either data set must already be loaded, or the result is false.
		/// </summary>
		public bool AllowGallery(GUID cardguid)
		{
			if (cardguid == GUID.Invalid)
				return false;
			CardData carddata = CardDatabase.Instance.GetCardData(cardguid);
			if (!XDebug.Verify(carddata != null))
				return false;
			if (carddata.UsePathCard)
				return HasRelics && UnlockedRelics.Contains(cardguid);
			else
				return HasCollection && Collection.GetCardCount(cardguid) > 0;
		}

		public void ShowEditor(EditorSettings settings)
		{
			DeckEditorUi.ShowDeckEditor(settings);
		}

		public bool SetGameSetup(GameSetup gameSetup, int targetGameActionIndex = -1, int playerIndex = 0)
		{
			CombatSceneParameters combatSceneParam = CombatSceneParameters.GetOrCreateInstance();
			if (!XDebug.Verify(combatSceneParam != null))
				return false;

			// Stand-alone games get the save adapter unless a SaveFunc is already set.
			if (IsStandAlone && gameSetup != null && gameSetup.SaveFunc == null)
			{
				gameSetup.SaveFunc = StandAloneSaveAdapter;
			}

			SetGameId(gameSetup != null ? gameSetup.id : DBID.Invalid, ReplayType.Live);
			combatSceneParam.ReplayType = ReplayType.Live;
			combatSceneParam.GameSetup = gameSetup;
			combatSceneParam.PlayerIndex = playerIndex;
			// The disconnect grace period applies only when auto-concede is enabled. All resume
			// timers and the bonus time restart at zero, so nothing carries over from a previous
			// game.
			combatSceneParam.PlayerDisconnectedGracePeriodRemaining = gameSetup != null && gameSetup.DisconnectedAutoConcedeEnabled ? (float)this.GameSettings.DisconnectedGracePeriod.TotalSeconds : 0;
			combatSceneParam.PlayerEndTurnBonusTime = 0;
			combatSceneParam.TargetGameActionIndex = targetGameActionIndex;
			combatSceneParam.ResumeDisconnectedEndTurnPauseTime = TimeSpan.Zero;
			combatSceneParam.ResumeEndTurnPauseTime = TimeSpan.Zero;
			combatSceneParam.ResumeTurnTimeOffset = 0;

			return true;
		}
		public GameSetup GetGameSetup()
		{
			var combatSceneParam = CombatSceneParameters.GetOrCreateInstance();
			if (!XDebug.Verify(combatSceneParam != null))
				return null;
			return combatSceneParam.GameSetup;
		}

		/// <summary>
		/// The start message is sent only if the deck list arrived and the state is still
		/// StartingGame_SP.
		/// </summary>
		bool getDeckAndStartGame(Action sendStartMessage)
		{
			return getDeckListAndDo(() =>
			{
				if (XDebug.Verify(HasDecklist && (gameState == GameState.StartingGame_SP))) sendStartMessage();
			});
		}

		/// <summary>
		/// Stand-alone needs no settings request. Online, the callback runs for any reply, even one
		/// of the wrong type.
		/// </summary>
		public void GetGameSettings(Action callback)
		{
			if (IsStandAlone)
			{
				if (callback != null) callback();
				return;
			}

			var callbackId = RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
				XDebug.Verify(untypedResponse is GameSettingsMessage);
				if (callback != null) callback();
			});
			Send(new GameSettingsMessage(callbackId));
		}

		public void GetSiteConfig(Action<SiteConfig, string> callback)
		{
			// Makes a single attempt with no delay. The retry variant makes up to retryMax
			// attempts, three seconds apart.
			StartCoroutine( getSiteConfig(1, TimeSpan.Zero, callback) );
		}
		public void GetSiteConfigRetry(Action<SiteConfig, string> callback, int retryMax = 10)
		{
			StartCoroutine(getSiteConfig(retryMax, TimeSpan.FromSeconds(3.0f), callback));
		}
	}
}
