using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.IO;

using BrisaTec.Util;

using UnityEngine;
using UnityEngine.SceneManagement;
namespace BrisaTec.Ccg {
	public partial class ClientController : GlobalSingleton<ClientController> {
		ClientServerConnection clientConnection = new ClientServerConnection(Util.Json.OptionFlags.DoNotMask | Util.Json.OptionFlags.Transmit);
		NetMessageReliableBuffer netMessageReliableBuffer = new NetMessageReliableBuffer();

		List<NetMessage> crucibleNetMessages = new List<NetMessage>();
		StandaloneCrucibleContext crucibleContext = new StandaloneCrucibleContext();

		Ping ping = new Ping();

		/// <summary>
		/// Seeded from the clock, so each run draws a different sequence. It is kept out of
		/// serialization.
		/// </summary>
		[NonSerialized] public Rng Rng = new Rng(Rng.GetClockSeed());

		enum GameState {
			Idle, // Not currently in a game
			StartingGame_SP, // The initial singleplayer setup request is pending
			InGame, // The client is connected to a game server
			InEndGame,
		}

		#region Scene Management
		SceneStack sceneStack = new SceneStack();
		public PanelStack PanelStack = new PanelStack();

		// This needs to be kept around so it can try to relog in with the same params
		// after a disconnect (assuming clean disconnects don't null this out).
		#endregion

		public PersistedLoginInfo LoginInfo = new PersistedLoginInfo();

		#region Server-Connected Data
		// The server keeps this data up-to-date, and updates these objects whenever
		// they are changed on the server. Whenever these objects are changed, they
		// should be considered dirty and resubmitted to the server to ensure that it
		// matches the server-stored version

		[NonSerialized] PlayerData playerData = new PlayerData(); // This is the data that would be saved in a database

		[NonSerialized] public HashSet<GUID> PuzzleCompleted = new HashSet<GUID>(); // List of client completed puzzle which persist after UserSave Purge (on logout)

		#endregion
		#region Transient Server-Connected Data
		/// <summary>
		/// Transient state of the current matchmaking queue entry and of any match on deck.
		/// </summary>
		class MatchMakingData {
			public DBID matchSessionId;
			public long matchQueueEnterTime;
			public MatchType matchType;
			public DBID matchGroupId;
			public DBID matchDeckId;

			// Match On Deck info
			public DBID onDeckGameId;
			public long onDeckExpiry;
			public bool allowAutoReady;
			public bool localPlayerReady;
			public int playerCount;
			public int readyCount;
		}
		MatchMakingData matchMakingData = new MatchMakingData();

		class GameData {
			public DBID GameId;
			public ReplayType ReplayType;
		}
		GameData gameData = new GameData();
		#endregion # Server-Connected Data

		#region Event System
		/// <summary>
		/// Events tied to matchmaking
		/// </summary>
		public enum MatchMakingEvent {
			MatchOnDeck, // A match was found and waiting for players to accept or reject
			StatusUpdate, // Some other status/data changed
			ReturnToQueue, // A match was rejected and was canceled, but the player went back into the queue
			Cancelled, // A match was cancelled and the player was taken out of the queue
		}

		ResponseTable responseTable = new ResponseTable();
		public MessageResponseTable DefaultMessageHandler = new MessageResponseTable();
		public MessageResponseTable MessageHandler = new MessageResponseTable();
		PropertyChangeResponseTable PropertyChangeHandler = new PropertyChangeResponseTable();
		#endregion

		#region Login
		/// <summary>
		/// Takes in the information to log into the server with.
		/// </summary>
		public class LoginParameters {
			public enum ELoginAction {
				None,
				LoginWithPassword,
				LoginWithToken,
				LoginAsGuest,
				LoginWithOAuth,
				CreateGuestAccount,
				Reconnect,
			}
			public enum ELoginPhase {
				FetchingSiteConfig,
				Connecting,
				Connected,
				VersionCheck,
				Authenticating,
				AwaitingTFA,
				CreatingGuestAccount,
				Failed,
			}

			public long Start;
			public long LastConnectAttempt;

			public string ServerAddress;

			public ELoginAction LoginAction;

			public long Timeout = 20000L;

			/// <summary>
			/// The account to use when logging in
			/// </summary>
			public DBID AccountId;
			/// <summary>
			/// The email to use when logging in with a password.
			/// </summary>
			public string Email;
			/// <summary>
			/// The password to use when logging in with a password.
			/// </summary>
			public byte[] Password;
			/// <summary>
			/// The token to use when logging in with a token.
			/// </summary>
			public string Token;
			/// <summary>
			/// Guest accounts cannot login based of of a token. This is the shared secret passphrase used when attempting
			/// to login as a guest.
			/// </summary>
			public string GuestPassword;
			/// <summary>
			/// Stays DBID.Invalid for every action except LoginAsGuest.
			/// </summary>
			public DBID GuestAccount = DBID.Invalid;
			
			public ulong ReconnectToken;
			public bool Reconnect;

			// Parameters for logging into accounts w/ external OAuth Provider
			public OAuthProvider OAuthProvider;
			public string OAuthUserId;

			public Action<ELoginPhase> PhaseUpdate;
			public Action OnSuccess;
			public Action<LoginParameters, string> OnFail;
			public Action OnTFA;
			public int Attempt;

			public static LoginParameters LoginWithPassword(string email, byte[] password, Action<ELoginPhase> phaseUpdate, Action onSuccess, Action<LoginParameters, string> onFail, Action onTFA) {
				LoginParameters ret = new LoginParameters();
				ret.LoginAction = ELoginAction.LoginWithPassword;
				ret.Email = email;
				ret.Password = password;
				ret.PhaseUpdate = phaseUpdate;
				ret.OnSuccess = onSuccess;
				ret.OnFail = onFail;
				ret.OnTFA = onTFA;
				return ret;
			}

			public static LoginParameters LoginWithToken(DBID accountId, string token, Action<ELoginPhase> phaseUpdate, Action onSuccess, Action<LoginParameters, string> onFail) {
				LoginParameters ret = new LoginParameters();
				ret.LoginAction = ELoginAction.LoginWithToken;
				ret.AccountId = accountId;
				ret.Token = token;
				ret.PhaseUpdate = phaseUpdate;
				ret.OnSuccess = onSuccess;
				ret.OnFail = onFail;
				return ret;
			}

			public static LoginParameters LoginAsGuest(DBID accountId,
				string password,
				Action<ELoginPhase> phaseUpdate, Action onSuccess, Action<LoginParameters, string> onFail) {
				LoginParameters ret = new LoginParameters();
				ret.LoginAction = ELoginAction.LoginAsGuest;
				ret.GuestAccount = accountId;
				ret.GuestPassword = password;
				ret.PhaseUpdate = phaseUpdate;
				ret.OnSuccess = onSuccess;
				ret.OnFail = onFail;
				return ret;
			}

			public static LoginParameters CreateGuestAccount(Action<ELoginPhase> phaseUpdate, Action onSuccess, Action<LoginParameters, string> onFail) {
				LoginParameters ret = new LoginParameters();
				ret.LoginAction = ELoginAction.CreateGuestAccount;
				ret.PhaseUpdate = phaseUpdate;
				ret.OnSuccess = onSuccess;
				ret.OnFail = onFail;
				return ret;
			}

			/// <summary>
			/// Built from the singleton's saved login state, with no phase or success callbacks.
			/// AccountId falls back to DBID.Invalid when LoginInfo is null. Both LoginAction and
			/// the Reconnect flag mark the attempt as a reconnect.
			/// </summary>
			public static LoginParameters LoginReconnect() {
				LoginParameters ret = new LoginParameters();
				ret.LoginAction = ELoginAction.Reconnect;
				ret.AccountId = XDebug.Verify(Instance.LoginInfo != null) ? Instance.LoginInfo.AccountId : DBID.Invalid;
				ret.ReconnectToken = Instance.ReconnectToken;
				ret.Reconnect = true;

				// Whatever error the attempt reports, the reconnect failure handler is given
				// "Timeout".
				ret.OnFail = (lp, err) => { Instance.onReconnectFailed("Timeout"); };
				return ret;
			}

			public static LoginParameters LoginOAuth(OAuthProvider oauthProvider, string code, Action<ELoginPhase> phaseUpdate, Action onSuccess, Action<LoginParameters, string> onFail) {
				LoginParameters ret = new LoginParameters();
				ret.LoginAction = ELoginAction.LoginWithOAuth;
				ret.OAuthProvider = oauthProvider;
				// For OAuth, Token carries the provider's code rather than a session token.
				ret.Token = code;
				ret.PhaseUpdate = phaseUpdate;
				ret.OnSuccess = onSuccess;
				ret.OnFail = onFail;
				return ret;
			}

			/// <summary>
			/// Produces the same parameters as LoginWithToken.
			/// </summary>
			public static LoginParameters LoginWithAccountIdAndToken(DBID accountId, string token, Action<ELoginPhase> phaseUpdate, Action onSuccess, Action<LoginParameters, string> onFail) {
				LoginParameters ret = new LoginParameters();
				ret.LoginAction = ELoginAction.LoginWithToken;
				ret.AccountId = accountId;
				ret.Token = token;
				ret.PhaseUpdate = phaseUpdate;
				ret.OnSuccess = onSuccess;
				ret.OnFail = onFail;
				return ret;
			}
		}
		#endregion

		#region Player Data
		/// <summary>
		/// Gets/sets the player's favorite card.
		/// </summary>
		public GUID FavoriteCard {
			get {
				// Without player data a fixed fallback card is returned, and the setter drops the
				// value.
				if (!XDebug.Verify(this.PlayerData != null))
					return new GUID(71156249580506694ul);
				return this.PlayerData.FavoriteCard;
			}
			set {
				if (XDebug.Verify(this.PlayerData != null))
					this.PlayerData.FavoriteCard = value;
			}
		}

		/// <summary>
		/// Gets/sets the player's favorite cardback.
		/// </summary>
		public DeckCardback FavoriteCardback {
			get {
				// Unlike FavoriteCard, a missing PlayerData is not flagged here; the default
				// cardback is returned. There is no setter.
				if (!this.HasPlayerData)
					return default(DeckCardback);
				return this.PlayerData.FavoriteCardback;
			}
		}

		#endregion
		#region Leaderboards
		class LeagueCacheEntry {
			public uint SequenceId;
			public LeagueInfo LeagueInfo;
		}

		Dictionary<DBID, LeagueCacheEntry> leagueCache = new Dictionary<DBID, LeagueCacheEntry>();

		#endregion

		/// <summary>
		/// With Conditional, calls and their argument evaluation are removed from builds that
		/// define neither UNITY_EDITOR nor DEVELOPMENT_BUILD.
		/// </summary>
		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
		internal void LoopbackSend(NetMessage message) {
		}
		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
		public void LoopbackSend(List<NetMessage> messages) {
		}

		#region Card Make/Unmake Functions
		/// <summary>
		/// Returns the amount of applicable wildcards a player has.
		/// </summary>
		/// <param name="carddata"></param>
		/// <returns></returns>
		public uint GetApplicableWildCardCount(CardData carddata) {
			CardList collection = this.Collection;
			if (!XDebug.Verify(carddata != null && collection != null))
				return 0;

			if (carddata.set == CardSet.CorePurple)
				return 0;

			GUID wildcard = MTSingleton<CardDatabase>.Instance.GetWildCardToCraft(carddata);
			if (wildcard == GUID.Invalid)
				return 0;

			return collection.GetCardCount(wildcard);
		}

		/// <summary>
		/// Decrements the wildcard accordingly.
		/// </summary>
		/// <param name="carddata"></param>
		/// <param name="wildGuid"></param>
		/// <returns>Returns if it succeeded</returns>
		public bool DecrementApplicableWildCardCount(CardData carddata, out GUID wildGuid) {
			CardList collection = this.Collection;
			if (!XDebug.Verify(carddata != null && collection != null)) {
				wildGuid = GUID.Invalid;
				return false;
			}

			wildGuid = MTSingleton<CardDatabase>.Instance.GetWildCardToCraft(carddata);
			if (wildGuid == GUID.Invalid) {
				return false;
			}

			if (!collection.RemoveCard(wildGuid, 1))
				return false;

			return true;
		}

		/// <summary>
		/// Make amount is the rarity's base times the multiplier at the rarity's index, truncated
		/// and clamped at 0. Base 100 with multiplier 1.5 gives 150, and 100 × 0.333 gives 33. A
		/// missing or short multiplier array gives 0.
		/// </summary>
		public int GetMakeAmount(CardData cardData) {
			RarityData rarityData = MTSingleton<WorldDatabase>.Instance.GetRarityData(cardData.rarity);
			if (!XDebug.Verify(rarityData != null))
				return 0;

			float[] multipliers = GameSettings.CraftingMakeMultipliers;
			float mult = multipliers != null && multipliers.Length > (int)cardData.rarity ? multipliers[(int)cardData.rarity] : 0.0f;

			return XMath.Max((int)(rarityData.make * mult), 0);
		}

		/// <summary>
		/// Same as GetMakeAmount, but wild cards also take the wild multiplier, which defaults to 1
		/// rather than 0 when absent. Base 20, multiplier 0.5 and wild multiplier 0.5 give 5.
		/// </summary>
		public int GetUnmakeAmount(CardData cardData) {
			RarityData rarityData = MTSingleton<WorldDatabase>.Instance.GetRarityData(cardData.rarity);
			if (!XDebug.Verify(rarityData != null))
				return 0;

			float[] multipliers = GameSettings.CraftingUnmakeMultipliers;
			float mult = multipliers != null && multipliers.Length > (int)cardData.rarity ? multipliers[(int)cardData.rarity] : 0.0f;
			if (cardData.type == CardType.Wild) {
				float[] wildMultipliers = GameSettings.CraftingUnmakeWildMultipliers;
				mult *= wildMultipliers != null && wildMultipliers.Length > (int)cardData.rarity ? wildMultipliers[(int)cardData.rarity] : 1.0f;
			}

			return XMath.Max((int)(rarityData.unmake * mult), 0);
		}
		#endregion

		#region Player Accessors
		/// <summary>
		/// Standalone, this only logs and never calls back. Online, the local flag changes only
		/// after the server sends SuccessMessage. The callback gets null on success and
		/// "InternalError" on any other reply.
		/// </summary>
		public void SetIsSignedUpForMobileNotifications(bool isSignedUpForMobileNotifications, Action<string> callback) {
			if (IsStandAlone) {
				XDebug.LogError("Not supported");
				return;
			}

			// The handler is registered first because its token goes into the request.
			ulong messageId = RegisterMessageHandler(this, (untypedResponse, callbackContext) => {
				if (untypedResponse is SuccessMessage) {
					PlayerData.IsSignedUpForMobileNotifications = isSignedUpForMobileNotifications;
					callback?.Invoke(null);
					return;
				}
				XDebug.LogWarning("Unhandled response: {0}", untypedResponse);
				callback?.Invoke("InternalError");
				return;
			});
			Send(new SetIsSignedUpForMobileNotifications_ClFe(messageId, isSignedUpForMobileNotifications));
		}

		/// <summary>
		/// Sets whether tooltip for the specified card's ability should be shown when get that card (while deck building and in opponent's play area. )
		/// </summary>
		public void SetShowAbilityTooltip(GUID guid, bool value) {
			if (!XDebug.Verify(PlayerData != null && PlayerData.UserSettings != null))
				return;
			PlayerData.UserSettings.SetShowTooltip(guid, value);
		}

		/// <summary>
		/// Returns whether tooltip for the specified card's ability should be shown when get that card (while deck building and in opponent's play area. )
		/// </summary>
		public bool GetShowAbilityTooltip(GUID guid) {
			if (!XDebug.Verify(PlayerData != null && PlayerData.UserSettings != null))
				return true;
			return PlayerData.UserSettings.GetShowTooltip(guid);
		}

		/// <summary>
		/// Save out all client-side settings.
		/// </summary>
		public void SaveAbilityTooltipSettings() {
			if (!XDebug.Verify(PlayerData != null && PlayerData.UserSettings != null))
				return;

			// Check hash - only save if something changed
			if (PlayerData.UserSettings.CalculateCRC() == PlayerData.UserSettings.LastSavedCRC)
				return;

			if (IsStandAlone) {
				SaveLocal();
			}
			else {
				Send(new SetUserSettingsMessage(PlayerData.UserSettings));
			}
		}
		#endregion

		/// <summary>
		/// Scale unity timescale based on multiplier from connected managers
		/// </summary>
		public static void UpdateTimeScale() {
			float newTimeScale = 1f;
			if (GameRecorder.IsInstantiated)
				newTimeScale *= GameRecorder.Instance.TimeScale;
			if (GameController.IsInstantiated)
				newTimeScale *= GameController.Instance.TimeScale;
			Time.timeScale = newTimeScale;
		}

		public bool TournamentsEnabled {
			get {
				return false;
			}
		}

		/// <summary>
		/// Binds the crucible context to the local save. Every Gold write is saved at once.
		/// </summary>
		class StandaloneCrucibleContext : ISCrucibleContext {
			public int Gold {
				get {
					return Instance.LocalPlayerSave.Gold;
				}
				set {
					Instance.localUpdateGold(value);
					Instance.SaveLocal(false, true);
				}
			}

			public int Level {
				get {
					return Instance.LocalPlayerSave.Level;
				}
			}

			public Inventory Inventory {
				get {
					return Instance.LocalPlayerSave.Inventory;
				}
			}

			public IPlayerData IPlayerData {
				get {
					return Instance.PlayerData;
				}
			}

			public IServerSettings IServerSettings {
				get {
					return MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings;
				}
			}

			/// <summary>
			/// Writing to JSON and parsing back yields a separate object, so later changes to the
			/// caller's message don't reach the queued copy. A message that fails to parse is
			/// dropped without notice.
			/// </summary>
			public void SendMessage(NetMessage message) {
				NetMessage copy;
				if (Util.Json.Parse<NetMessage>(Util.Json.Write<NetMessage>(message, Util.Json.OptionFlags.DoNotMask), out copy, Util.Json.OptionFlags.None))
					Instance.crucibleNetMessages.Add(copy);
			}
		}
	}

	public class MatchOnDeckUpdatedArgs : EventArgs {
		public readonly int PlayerTotal;
		public readonly int ReadyCount;

		public MatchOnDeckUpdatedArgs(int playerTotal, int readyCount) {
			PlayerTotal = playerTotal;
			ReadyCount = readyCount;
		}
	}

	public class SceneLoadArgs : EventArgs {
		public readonly string SceneName;

		public SceneLoadArgs(string sceneName) {
			this.SceneName = sceneName;
		}
	}

	/// <summary>
	/// Show and Hide start null. The three collections start empty, never null.
	/// </summary>
	internal class PanelBehavior {
		public EPanel Panel;
		public Action<bool, bool, object> Show;
		public Action<bool, bool> Hide;
		public HashSet<EPanel> Companions;
		public HashSet<EPanel> Cohabitable;
		public List<EPanel> Priors;

		public PanelBehavior(EPanel panel) {
			Panel = panel;
			Show = null;
			Hide = null;
			Companions = new HashSet<EPanel>();
			Cohabitable = new HashSet<EPanel>();
			Priors = new List<EPanel>();
		}
	}
}
