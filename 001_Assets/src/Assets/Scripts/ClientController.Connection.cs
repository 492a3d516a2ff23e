/*
 * Manages the client's connection lifecycle. A login request goes through ConnectAndLogin and
 * DoConnectAndLogin, which step through fetching the site config, opening the socket, exchanging
 * hello messages and sending the chosen login message. Per-frame update methods poll the socket,
 * retry closed connections and route incoming messages until each stage changes ConnectionState.
 * Every stage reads the shared loginParams field, and connectAndLoginSuccess or
 * connectAndLoginFail clears it to end the attempt. The file also persists login info, the
 * stand-alone flag and the preferred socket address family, and schedules or cancels one reminder
 * notification.
 */
using System;
using System.Collections;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BrisaTec.Ccg
{
	public partial class ClientController : GlobalSingleton<ClientController>
	{
		/// <summary>
		/// Schedules at most one reminder. It first cancels notification id 10, then schedules that
		/// same id for the first in-progress mission, in InProgress key order, that exists, is
		/// neither DevOnly nor hidden, and has localized reminder text.
		/// </summary>
		private void TryScheduleStoryNotification()
		{
			GlobalSingleton<LocalNotificationController>.Instance.CancelNotification(10);

            if (HasMissionState)
			{
				foreach (var guid in MissionState.InProgress.Keys)
				{
					var mission = MTSingleton<WorldDatabase>.Instance.GetMission(guid);
					if (mission == null)
						continue;
					if (mission.DevOnly || mission.Hide)
						continue;
					if (string.IsNullOrEmpty(mission.ReminderNotification))
						continue;
					var text = Localization.TryGet(mission.ReminderNotification);
					if (string.IsNullOrEmpty(text))
						continue;
					// The reminder fires 3600 seconds, one hour, after the current UTC time.
					var deltaTime = 3600;
					var fireDate = DateTime.UtcNow + TimeSpan.FromSeconds(deltaTime);
					GlobalSingleton<LocalNotificationController>.Instance.SendNotification(10, fireDate, Localization.Get("GameTitle"), text, NotificationImportance.High, default(Color32?), false, false, true, "", null, "default", Array.Empty<LocalNotificationController.Action>());
					// Returning here means later eligible missions are never scheduled, because
					// the single id allows only one pending reminder.
					return;
				}
			}
		}

		/// <summary>
		/// TryCancelStoryNotificationCoroutine is passed by ref so the helper can track the running
		/// instance; the coroutine resets the field to null itself when it finishes.
		/// </summary>
		private void StartTryCancelStoryNotificationCoroutine()
		{
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref TryCancelStoryNotificationCoroutine, TryCancelStoryNotification());
		}

        /// <summary>
        /// Waits one frame at a time until the LocalNotificationController singleton returns an
        /// instance, then cancels the same id that TryScheduleStoryNotification uses.
        /// </summary>
        private IEnumerator TryCancelStoryNotification()
		{
			LocalNotificationController instance;
			while ((instance = GlobalSingleton<LocalNotificationController>.Instance) == null)
			{
				yield return null;
			}
			instance.CancelNotification(10);
			TryCancelStoryNotificationCoroutine = null;
			yield break;
		}

		/// <summary>
		/// loginParams is cleared before ForceDisconnect so no pending login step keeps running.
		/// AllowAutoConnect is then re-enabled after ForceDisconnect has set ConnectionState to
		/// ConnectFailed.
		/// </summary>
		private void rebootConnection(string reason)
		{
			XDebug.Log("Reboot connection: {0}", reason);
			loginParams = null;
			ForceDisconnect();
			AllowAutoConnect = true;
		}

		/// <summary>
		/// Selects where login info lives: the settings file when true, otherwise PlayerPrefs. A
		/// missing key reads as 0, which means false.
		/// </summary>
		public bool LoginOnDisk
		{
			get
			{
				return PlayerPrefs.GetInt(ClientController.LoginOnDiskKey) != 0;
			}
		}

		public bool IsMob
		{
			get
			{
                return false;
			}
		}

        /// <summary>
        /// Runs only once, because the initialized flag is set at the end.
        /// GameSettingsHandleInternal must exist before ChatFilter is built from
        /// GameSettingsHandle, and the server address is configured before any login info is
        /// loaded.
        /// </summary>
        public void Init(bool setStandAloneIfNotInitialized = false)
		{
			if (initialized)
			{
				return;
			}
			// Removing the handler before adding it keeps exactly one subscription, even if the
			// handler was attached earlier.
			SceneManager.sceneLoaded -= OnSceneLoaded;
			SceneManager.sceneLoaded += OnSceneLoaded;
			GameSettingsHandleInternal = new GameSettingsHandleSimple(XDebug.LogInstance);
			GameSettingsHandle.OnGameSettingsChanged += OnGameSettingsChanged;
			DBID.Init(0);
			GameVersioning.Init();
			MTSingleton<CardDatabase>.Instantiate();
			ClientCrashReporter.Initialize();
			SStoreWeeklyChest = new SStoreWeeklyChest(new StoreWeeklyChestDataAccessor());
			PaymentHandler = GetComponentInChildren<PaymentHandler>();
			// Forcing stand-alone mode logs out first and ignores both AllowStandAlone and the
			// stored preference.
			if (setStandAloneIfNotInitialized)
			{
				this.onLogout();
				this.IsStandAlone = true;
			}
			else
			{
				// Stand-alone mode needs both AllowStandAlone and a stored "IsStandAlone" value of
				// 1; a missing key defaults to 0.
				this.IsStandAlone = (this.AllowStandAlone && (PlayerPrefs.GetInt("IsStandAlone", 0) == 1));
			}
			// Stand-alone mode feeds default settings through the normal message handler with
			// token 0. Online mode only installs empty settings directly.
			if (this.IsStandAlone)
			{
				this.handleGameSettingsMessage(new GameSettingsMessage(0UL, new GameSettings()));
				this.ConnectionState = ConnectionState.StandAlone;
			}
			else
			{
				this.GameSettingsHandleInternal.GameSettings = new GameSettings();
			}
			this.ChatFilter = new ChatFilter(this.GameSettingsHandle);
			this.configureServerAddressInitial();
			this.AllowAutoConnect = true;
			this.loadLoginInfo();
			StartTryCancelStoryNotificationCoroutine();
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref matchMakingNotificationCoroutine, matchMakingNotificationUpdate());
			ApplicationResumeTime = XTime.Milliseconds;
			initialized = true;
		}

		/// <summary>
		/// Resets the session: it cancels matchmaking, marks the state LoggedOut, forgets the hello
		/// exchange, and clears player data. The social manager is touched only if it already
		/// exists.
		/// </summary>
		private void onLogout()
		{
			CancelMatchQueue();
			this.ConnectionState = ConnectionState.LoggedOut;
			this.isHelloResponseReceived = false;
			this.HasStartedStory001ImmediatelyOnLogin = false;
			if (GlobalSingleton<ClientSocialManager>.IsInstantiated)
			{
				GlobalSingleton<ClientSocialManager>.Instance.Clear();
			}
			this.ClearPlayerData();
		}

		/// <summary>
		/// The built-in address is used only until SiteConfig is available; SiteConfig's frontend
		/// address replaces it.
		/// </summary>
		private void configureServerAddressInitial()
		{
			this.ServerAddress = "frontend.cardgame.example:5222";
			if (SiteConfig.Instance != null)
			{
				this.ServerAddress = SiteConfig.Instance.FrontendServerAddress;
			}
		}

		public PlayerSaveData LocalPlayerSave
        {
			get{
				return localPlayerSave;
            }
			set{
				this.localPlayerSave = value;
			}
        }

        /// <summary>
        /// Besides updating the live address, this persists it under the "ServerAddress"
        /// PlayerPrefs key.
        /// </summary>
        public void SetServerAddress(string serverAddress)
		{
			this.ServerAddress = serverAddress;
			PlayerPrefs.SetString("ServerAddress", this.ServerAddress);
		}

		public void SetLoginOnDisk(bool value)
		{
			PlayerPrefs.SetInt(ClientController.LoginOnDiskKey, value ? 1 : 0);
		}

		/// <summary>
		/// Uses the same JSON flags for both stores. When LoginOnDisk is true, only the file is
		/// written and PlayerPrefs is left untouched.
		/// </summary>
		public void SaveLoginInfo()
		{
			if (this.LoginOnDisk)
			{
				string value = FileSystem.GetExecutableSettingsPath() + ClientController.LoginOnDiskFile;
				FileSystem.WriteAllTextRobust(value, Json.Write<PersistedLoginInfo>(this.LoginInfo, Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence));
				XDebug.Log("LoginOnDisk written to: {0}", value);
				return;
			}
			PlayerPrefs.SetString(ClientController.LoginInfoKey, Json.Write<PersistedLoginInfo>(this.LoginInfo, Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence));
		}

		/// <summary>
		/// The PlayerPrefs copy is deleted outright. The disk copy cannot be deleted this way, so
		/// it is overwritten with the empty info instead.
		/// </summary>
		public void ClearLoginInfo()
		{
			XDebug.Log("ClearLoginInfo");
			this.LoginInfo = new PersistedLoginInfo();
			PlayerPrefs.DeleteKey(ClientController.LoginInfoKey);
			if (this.LoginOnDisk)
			{
				this.SaveLoginInfo();
			}
		}

		/// <summary>
		/// Keeps only the email and writes the result to whichever store LoginOnDisk selects.
		/// </summary>
		public void ClearLoginInfoExceptEmail()
		{
			XDebug.Log("ClearLoginInfoExceptEmail");
			this.LoginInfo = new PersistedLoginInfo
			{
				Email = this.LoginInfo.Email
			};
			this.SaveLoginInfo();
		}

		/// <summary>
		/// Reads from the store LoginOnDisk selects. Missing or empty text leaves LoginInfo as it
		/// was. A successful parse turns RememberMe on only when a token is present. A parse
		/// failure just logs the parser's message.
		/// </summary>
		private void loadLoginInfo()
		{
			string text = null;
			if (this.LoginOnDisk)
			{
				text = FileSystem.ReadAllText(FileSystem.GetExecutableSettingsPath() + ClientController.LoginOnDiskFile);
			}
			else
			{
				text = PlayerPrefs.GetString(ClientController.LoginInfoKey);
			}
			if (!string.IsNullOrEmpty(text))
			{
				string text2;
				if (Json.Parse<PersistedLoginInfo>(text, out this.LoginInfo, out text2, Json.OptionFlags.None))
				{
					this.RememberMe = !string.IsNullOrEmpty(this.LoginInfo.Token);
					return;
				}
				XDebug.LogWarning("Failed to load login info: {0}", text2);
			}
		}

		/// <summary>
		/// Player data is cleared only when the mode actually changes. Switching on closes the
		/// socket and logs out. Switching off does not start a connection. The preference is
		/// written on every call, even when nothing changed.
		/// </summary>
		public void SetStandAlone(bool value)
		{
			if (value != this.IsStandAlone)
			{
				this.clearData();
				this.IsStandAlone = value;
				if (value)
				{
					this.clientConnection.Close(true);
					this.onLogout();
					this.ConnectionState = ConnectionState.StandAlone;
					this.handleGameSettingsMessage(new GameSettingsMessage(0UL, new GameSettings()));
				}
			}
			PlayerPrefs.SetInt("IsStandAlone", this.IsStandAlone ? 1 : 0);
		}

		/// <summary>
		/// Empty or null URLs are ignored; a missing http or https prefix is added before the URL
		/// is opened.
		/// </summary>
		public void OpenUrl(string url)
		{
			if (!string.IsNullOrEmpty(url))
			{
				url = HttpUtil.PrefixWithHttpOrHttpsIfMissing(url);
				Application.OpenURL(url);
			}
		}

		/// <summary>
		/// Null parameters are rejected through Verify. A fresh login clears player data, but a
		/// reconnect keeps it. Start is the reference point for the timeout checked in tryConnect.
		/// </summary>
		public void ConnectAndLogin(ClientController.LoginParameters data)
		{
			if (!XDebug.Verify(data != null, default(ParamGuard)))
			{
				return;
			}
			if (!data.Reconnect)
			{
				this.ClearPlayerData();
			}
			this.loginParams = data;
			this.loginParams.Start = XTime.Milliseconds;
			this.DoConnectAndLogin();
		}

		/// <summary>
		/// Acts as a re-entrant step function. Each call advances one stage and returns, and later
		/// callbacks or update loops call back in. Without loginParams there is nothing to do.
		/// </summary>
		private void DoConnectAndLogin()
		{
			if (this.loginParams == null)
			{
				return;
			}
			if (SiteConfig.Instance == null)
			{
				this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.FetchingSiteConfig);
				// DoConnectAndLoginReceivedSiteConfig is the callback, and it re-enters this
				// method once the config fetch succeeds.
				this.GetSiteConfigRetry(DoConnectAndLoginReceivedSiteConfig, 10);
				return;
			}
			if (!this.IsConnected)
			{
				// An address in the parameters overrides the controller's address. Otherwise the
				// current address is copied into the parameters so retries in tryConnect reuse it.
				if (!string.IsNullOrEmpty(this.loginParams.ServerAddress))
				{
					this.ServerAddress = this.loginParams.ServerAddress;
				}
				else
				{
					this.loginParams.ServerAddress = this.ServerAddress;
				}
				this.tryConnect();
				return;
			}
			if (!this.isHelloResponseReceived)
			{
				this.sendHello();
				return;
			}
			this.performLoginAction();
		}

		/// <summary>
		/// Any non-null error ends the attempt as ConnectFailed. Otherwise the method re-enters
		/// DoConnectAndLogin, which checks SiteConfig.Instance again.
		/// </summary>
		private void DoConnectAndLoginReceivedSiteConfig(SiteConfig siteConfig, string error)
		{
			if ((error != null))
			{
				this.connectAndLoginFail(ConnectionState.ConnectFailed, error);
				return;
			}
			DoConnectAndLogin();
		}

		/// <summary>
		/// AllowAutoConnect is turned off first. Disconnect sets LoggedOut through onLogout, and
		/// the state is then overwritten with None.
		/// </summary>
		public void CancelConnectAndLogin()
		{
			this.AllowAutoConnect = false;
			this.Disconnect();
			this.ConnectionState = ConnectionState.None;
			this.loginParams = null;
		}

		/// <summary>
		/// The Failed phase is reported while loginParams is still set, because phaseUpdate reads
		/// that field. Both loginParams and OnFail are cleared before the callback runs. This lets
		/// the callback start a new ConnectAndLogin, and it keeps the same failure from being
		/// reported twice.
		/// </summary>
		private void connectAndLoginFail(ConnectionState state, string error)
		{
			XDebug.Log("connectAndLoginFail state:{0}; error: {1}", state, error);
			this.AllowAutoConnect = false;
			this.ConnectionState = state;
			if (state == ConnectionState.ConnectFailed)
			{
				this.isHelloResponseReceived = false;
			}
			if (this.loginParams != null)
			{
				this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.Failed);
				ClientController.LoginParameters currentLoginParams = this.loginParams;
				this.loginParams = null;
				Action<ClientController.LoginParameters, string> onFail = currentLoginParams.OnFail;
				currentLoginParams.OnFail = null;
				if (onFail == null)
				{
					return;
				}
				onFail(currentLoginParams, error);
			}
		}

		/// <summary>
		/// Assumes loginParams is set. The field is cleared before OnSuccess runs so the callback
		/// can begin another login.
		/// </summary>
		private void connectAndLoginSuccess()
		{
			this.MatchQueueActivityFlags = 0U;
			this.AllowAutoConnect = true;
			ClientController.LoginParameters currentLoginParams = this.loginParams;
			this.loginParams = null;
			Action onSuccess = currentLoginParams.OnSuccess;
			if (onSuccess == null)
			{
				return;
			}
			onSuccess();
		}

		/// <summary>
		/// Does nothing when there is no login in progress or no PhaseUpdate callback.
		/// </summary>
		private void phaseUpdate(ClientController.LoginParameters.ELoginPhase phase)
		{
			if (this.loginParams != null && this.loginParams.PhaseUpdate != null)
			{
				this.loginParams.PhaseUpdate(phase);
			}
		}

		/// <summary>
		/// Called for the first attempt and for every retry. It gives up once elapsed time reaches
		/// Timeout; for example, with Start=1000 ms and Timeout=30000 ms, a retry at 31000 ms fails
		/// with "Timeout". A reconnect keeps the existing reliable message buffer, while a fresh
		/// connect replaces it.
		/// </summary>
		private void tryConnect()
		{
			if (this.loginParams == null)
			{
				return;
			}
			if (XTime.Milliseconds - this.loginParams.Start >= this.loginParams.Timeout)
			{
				this.connectAndLoginFail(ConnectionState.ConnectFailed, "Timeout");
				return;
			}
			bool flag = this.loginParams.LoginAction == ClientController.LoginParameters.ELoginAction.Reconnect;
			this.ConnectionState = (flag ? ConnectionState.Reconnecting : ConnectionState.Connecting);
			this.isHelloResponseReceived = false;
			this.ping.Reset();
			if (!flag)
			{
				this.netMessageReliableBuffer = new NetMessageReliableBuffer();
			}
			string text = this.loginParams.ServerAddress;
			if (!XDebug.Verify(text != null, default(ParamGuard)))
			{
				text = "frontend.cardgame.example:5222";
			}
			string text2;
			// The attempt counter is incremented inside this log call, so the first attempt logs
			// 1.
			XDebug.Log("Try {0} to:{1}   attempt:{2}", flag ? "reconnect" : "connect", text, (this.loginParams.Attempt = this.loginParams.Attempt + 1));
			this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.Connecting);
			this.loginParams.LastConnectAttempt = XTime.Milliseconds;
			this.clientConnection.PreferredAddressFamily = this.getPreferredSocketAddressFamily();
			// Uses the configured timeout only when it is above 1000 ms, otherwise 10000 ms. A
			// setting of 5000 gives 5 s, while 1000 or 500 gives 10 s.
			this.clientConnection.ConnectTimeout = TimeSpan.FromMilliseconds((double)((MTSingleton<ClientSettings>.Instance.ConnectTimeoutMs > 1000L) ? MTSingleton<ClientSettings>.Instance.ConnectTimeoutMs : 10000L));
			text2 = "mythgardsecure://{0}/ws/";

			// Only BadURI fails immediately. Any other result is resolved later as
			// updateConnecting polls the socket.
			if (this.clientConnection.Connect(BrisaTec.Util.Network.GetServerUrl(text2, text), ClientController.ValidateServerCertificate) == ClientServerConnection.ConnectResult.BadURI)
			{
				this.connectAndLoginFail(ConnectionState.ConnectFailed, "BadURI");
			}
		}

		/// <summary>
		/// Polls an attempt in progress. Once the socket is open, it records the address family and
		/// sends hello. If the socket has closed, it retries only after 250 ms; for example, with
		/// the last attempt at 5000 ms, the retry comes after 5250 ms. The timeout check in
		/// tryConnect limits how many retries happen.
		/// </summary>
		private void updateConnecting()
		{
			if (!XDebug.Verify(this.loginParams != null, default(ParamGuard)))
			{
				return;
			}
			if (this.clientConnection.IsConnected)
			{
				this.savePreferredSocketAddressFamily();
				this.ConnectionState = ConnectionState.Connected;
				this.sendHello();
				return;
			}
			if (this.clientConnection.IsClosed && XTime.Milliseconds > this.loginParams.LastConnectAttempt + 250L)
			{
				this.tryConnect();
			}
		}

		/// <summary>
		/// Remembers the address family of the connection that worked, and tryConnect passes it as
		/// the preference next time. Any other family clears the preference.
		/// </summary>
		private void savePreferredSocketAddressFamily()
		{
			switch (this.clientConnection.AddressFamily)
			{
			case System.Net.Sockets.AddressFamily.InterNetwork:
				PlayerPrefs.SetString("PreferredSocketAddressFamily", "ipv4");
				return;
			case System.Net.Sockets.AddressFamily.InterNetworkV6:
				PlayerPrefs.SetString("PreferredSocketAddressFamily", "ipv6");
				return;
			default:
				PlayerPrefs.DeleteKey("PreferredSocketAddressFamily");
				return;
			}
		}

		/// <summary>
		/// Values other than the two strings stored by savePreferredSocketAddressFamily give null,
		/// which means no preference.
		/// </summary>
		private System.Net.Sockets.AddressFamily? getPreferredSocketAddressFamily()
		{
			string @string = PlayerPrefs.GetString("PreferredSocketAddressFamily");
			if (@string != null)
			{
				if (@string == "ipv4")
				{
					return new System.Net.Sockets.AddressFamily?(System.Net.Sockets.AddressFamily.InterNetwork);
				}
				if (!(@string == "ipv6"))
				{
					return null;
				}
				return new System.Net.Sockets.AddressFamily?(System.Net.Sockets.AddressFamily.InterNetworkV6);
			}
			return null;
		}

		/// <summary>
		/// Registers a response handler whose token travels in the hello message. A
		/// GreetingsMessage advances the login to performLoginAction, and any other response goes
		/// to handleConnectAndLoginError.
		/// </summary>
		private void sendHello()
		{
			ulong num = RegisterMessageHandler(this, delegate(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				GreetingsMessage greetingsMessage;
				if ((greetingsMessage = untypedResponse as GreetingsMessage) != null)
				{
					XDebug.Log("Received greetings message from server: {0}", greetingsMessage);
					this.ConnectionState = ConnectionState.ReceivedHelloResponse;
					this.isHelloResponseReceived = true;
					// Stores server time minus local UTC; a server running 5 seconds ahead gives a
					// delta of +5 s.
					this.ServerTimeDelta = greetingsMessage.ServerTimeUtc - DateTime.UtcNow;
					this.performLoginAction();
					return;
				}
				this.handleConnectAndLoginError(untypedResponse);
			});
			this.ConnectionState = ConnectionState.SendingHello;
			this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.VersionCheck);
			this.Send(new ClientHelloMessage(num, "0.15.2.17"));
			XDebug.Log("Sent client hello token: {0} version: {1}", num, "0.15.2.17");
		}

		/// <summary>
		/// Drains queued messages while the state stays SendingHello. The loop stops when the queue
		/// is empty or a handler moves the state on. Each message goes to its typed handler and
		/// then to handleMessage. A closed socket leads to a retry unless the attempt has already
		/// failed.
		/// </summary>
		private void updateSendingHello()
		{
			while (this.ConnectionState == ConnectionState.SendingHello)
			{
				NetMessage netMessage = this.tryReceiveMessage();
				if (netMessage == null)
				{
					break;
				}
				switch (netMessage.EMessage)
				{
				case EMessage.Error:
					this.handleTypedMessage<ErrorMessage>(netMessage, new Func<ErrorMessage, bool>(this.handleErrorMessageWhileConnecting));
					break;
				case EMessage.Hello:
					this.handleTypedMessage<GreetingsMessage>(netMessage, new Func<GreetingsMessage, bool>(this.handleGreetingsMessage));
					break;
				default:
					this.defaultMessageHandler(netMessage);
					break;
				}
				this.handleMessage(netMessage);
			}
			if (this.clientConnection.IsClosed)
			{
				this.handleDisconnectWhileConnecting();
			}
		}

		/// <summary>
		/// An ErrorMessage fails the login with the server's error text; any other type fails it
		/// with "UnexpectedResponse".
		/// </summary>
		private void handleConnectAndLoginError(NetMessage untypedResponse)
		{
			ErrorMessage errorMessage;
			if ((errorMessage = untypedResponse as ErrorMessage) != null)
			{
				this.handleErrorMessageWhileConnecting(errorMessage);
				return;
			}
			this.connectAndLoginFail(ConnectionState.ConnectFailed, "UnexpectedResponse");
		}

		private bool handleErrorMessageWhileConnecting(ErrorMessage message)
		{
			if (XDebug.Verify(message != null, default(ParamGuard)))
			{
				this.connectAndLoginFail(ConnectionState.ConnectFailed, message.Error);
			}
			else
			{
				this.connectAndLoginFail(ConnectionState.ConnectFailed, "BadCast");
			}
			return false;
		}

		private bool handleClosedBetaAccessRequiredMessage(ClosedBetaAccessRequiredMessage_FeCl message)
		{
			this.connectAndLoginFail(ConnectionState.ConnectFailed, "ErrorClosedBetaAccessRequired");
			return false;
		}
    
		/// <summary>
		/// Sends the message for the requested login action. None succeeds at once without
		/// authenticating. The login variants move to LoggingIn and wait for responses handled
		/// elsewhere. Reconnect sends nothing from here.
		/// </summary>
		private void performLoginAction()
		{
			if (!XDebug.Verify(this.loginParams != null, default(ParamGuard)))
			{
				return;
			}
			string platform = Application.platform.ToString();
			switch (this.loginParams.LoginAction)
			{
			case ClientController.LoginParameters.ELoginAction.None:
				this.connectAndLoginSuccess();
				return;
			case ClientController.LoginParameters.ELoginAction.LoginWithPassword:
				this.ConnectionState = ConnectionState.LoggingIn;
				this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.Authenticating);
				this.Send(new LoginWithPasswordMessage(this.loginParams.Email, this.loginParams.Password, this.RememberMe, platform));
				return;
			case ClientController.LoginParameters.ELoginAction.LoginWithToken:
				this.ConnectionState = ConnectionState.LoggingIn;
				this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.Authenticating);
				this.Send(new LoginWithTokenMessage(this.loginParams.AccountId, this.loginParams.Token, platform));
				return;
			case ClientController.LoginParameters.ELoginAction.LoginWithOAuth:
				this.ConnectionState = ConnectionState.LoggingIn;
				this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.Authenticating);
				this.Send(new LoginWithOAuth_ClFe(this.loginParams.OAuthProvider, this.loginParams.OAuthUserId, this.loginParams.Token, platform));
				return;
			case ClientController.LoginParameters.ELoginAction.LoginAsGuest:
				this.ConnectionState = ConnectionState.LoggingIn;
				this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.Authenticating);
				this.Send(new LoginAsGuestMessage_ClFe(0UL, this.loginParams.GuestAccount, this.loginParams.GuestPassword));
				return;
			case ClientController.LoginParameters.ELoginAction.CreateGuestAccount:
			{
				XDebug.Log("Creating a new guest account");
				this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.CreatingGuestAccount);
				// Creating a guest account takes two steps. The new credentials are checked and
				// then saved to PlayerPrefs before the guest login is sent. An invalid id or an
				// empty password closes the socket and fails the attempt.
				ulong num = RegisterMessageHandler(this, delegate(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
				{
					CreateGuestAccountResponseMessage_FeCl createGuestAccountResponseMessage_FeCl;
					if ((createGuestAccountResponseMessage_FeCl = (untypedResponse as CreateGuestAccountResponseMessage_FeCl)) != null)
					{
						XDebug.Log("Registered new account: {0}", createGuestAccountResponseMessage_FeCl.AccountId);
						if (!XDebug.Verify(createGuestAccountResponseMessage_FeCl.AccountId != DBID.Invalid && !string.IsNullOrEmpty(createGuestAccountResponseMessage_FeCl.Password), default(ParamGuard)))
						{
							this.clientConnection.Close(false);
							this.connectAndLoginFail(ConnectionState.ConnectFailed, "FailedToCreateGuestAccount");
							return;
						}
						PlayerPrefs.SetString("GuestAccountId", createGuestAccountResponseMessage_FeCl.AccountId.ToString());
						PlayerPrefs.SetString("GuestAccountPassword", createGuestAccountResponseMessage_FeCl.Password.ToString());
						this.ConnectionState = ConnectionState.LoggingIn;
						this.phaseUpdate(ClientController.LoginParameters.ELoginPhase.Authenticating);
						XDebug.Log("Logging in as guest: {0}", createGuestAccountResponseMessage_FeCl.AccountId);
						this.loginParams.GuestAccount = createGuestAccountResponseMessage_FeCl.AccountId;
						this.loginParams.GuestPassword = createGuestAccountResponseMessage_FeCl.Password;
						this.Send(new LoginAsGuestMessage_ClFe(0UL, this.loginParams.GuestAccount, this.loginParams.GuestPassword));
						return;
					}
					this.handleConnectAndLoginError(untypedResponse);
				});
				XDebug.Log("Creating a new guest account");
				this.Send(new CreateGuestAccountMessage_ClFe(num));
				return;
			}
			case ClientController.LoginParameters.ELoginAction.Reconnect:
				break;
			default:
				XDebug.LogWarning("Unhandled login action: {0}", this.loginParams.LoginAction);
				break;
			}
		}

		/// <summary>
		/// ConnectFailed is terminal. In any other state a closed socket triggers tryConnect, which
		/// returns early if no login is pending.
		/// </summary>
		private void handleDisconnectWhileConnecting()
		{
			if (this.ConnectionState != ConnectionState.ConnectFailed)
			{
				this.tryConnect();
			}
		}

		/// <summary>
		/// CreateGuestAccount messages skip defaultMessageHandler but still reach handleMessage
		/// like every other message.
		/// </summary>
		private void updateRecievedHelloResponse()
		{
			while (this.ConnectionState == ConnectionState.ReceivedHelloResponse)
			{
				NetMessage netMessage = this.tryReceiveMessage();
				if (netMessage == null)
				{
					break;
				}
				switch (netMessage.EMessage)
				{
				case EMessage.Error:
					this.handleTypedMessage<ErrorMessage>(netMessage, new Func<ErrorMessage, bool>(this.handleErrorMessageWhileConnecting));
					break;
				case EMessage.CreateGuestAccount:
					break;
				default:
					this.defaultMessageHandler(netMessage);
					break;
				}
				this.handleMessage(netMessage);
			}
			if (this.clientConnection.IsClosed)
			{
				this.handleDisconnectWhileConnecting();
			}
		}

		/// <summary>
		/// Uses the same drain loop as updateSendingHello, but only error messages get special
		/// handling while the state is Connected.
		/// </summary>
		private void updateConnected()
		{
			while (this.ConnectionState == ConnectionState.Connected)
			{
				NetMessage netMessage = this.tryReceiveMessage();
				if (netMessage == null)
				{
					break;
				}
				switch (netMessage.EMessage)
				{
				case EMessage.Error:
					this.handleTypedMessage<ErrorMessage>(netMessage, new Func<ErrorMessage, bool>(this.handleErrorMessageWhileConnecting));
					break;
				default:
					this.defaultMessageHandler(netMessage);
					break;
				}
				this.handleMessage(netMessage);
			}
			if (this.clientConnection.IsClosed)
			{
				this.handleDisconnectWhileConnecting();
			}
		}

		/// <summary>
		/// Accepts the server certificate only when the TLS validation reported no policy errors.
		/// </summary>
		public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		/// <summary>
		/// Setting ConnectFailed stops handleDisconnectWhileConnecting from retrying. Listeners are
		/// notified before the main menu loads.
		/// </summary>
		public void ForceDisconnect()
		{
			XDebug.Log("ForceDisconnect()");
			this.clientConnection.Close(true);
			this.ConnectionState = ConnectionState.ConnectFailed;
			if (this.OnDisconnect != null)
			{
				this.OnDisconnect();
			}
			LoadMainMenu();
		}

		/// <summary>
		/// Sets ClientServerConnection.DebugDelayConnectUntilTime to now plus the delay before
		/// closing the socket. ConnectionState is not changed here.
		/// </summary>
		public void DropConnection(float reconnectDelaySecs = 0f)
		{
			XDebug.Log("DropConnection()");
			ClientServerConnection.DebugDelayConnectUntilTime = DateTime.UtcNow + TimeSpan.FromSeconds((double)reconnectDelaySecs);
			this.clientConnection.Close(true);
		}

		/// <summary>
		/// A logout message is sent only if the socket is connected and the user is logged in.
		/// After that the local session is reset regardless.
		/// </summary>
		public void Disconnect()
		{
			XDebug.Log("Disconnect()");
			if (this.IsConnected && this.IsLoggedIn)
			{
				this.Send(new LogoutMessage());
			}
			this.clientConnection.Close(true);
			this.onLogout();
			this.isHelloResponseReceived = false;
		}

		/// <summary>
		/// Works only in the LoggingInTFA state with an open socket. Any other case fails the
		/// current login, which also invokes its OnFail callback.
		/// </summary>
		public void SendTwoFactorCode(int code)
		{
			if (this.ConnectionState != ConnectionState.LoggingInTFA)
			{
				this.connectAndLoginFail(ConnectionState.ConnectFailed, "InvalidState");
				return;
			}
			if (!this.clientConnection.IsConnected)
			{
				this.connectAndLoginFail(ConnectionState.ConnectFailed, "LostConnection");
				return;
			}
			this.Send(new LoginWithTwoFactorMessage(code));
		}

		/// <summary>
		/// The callback receives null on success and the error text on an ErrorMessage. Any other
		/// response type never calls it.
		/// </summary>
		public void ResendAccountVerificationEmail(Action<string> callback)
		{
			ulong token = RegisterMessageHandler(this, delegate(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
			{
				if (untypedResponse is SuccessMessage)
				{
					callback((string)null);
					return;
				}
				ErrorMessage errorMessage;
				if ((errorMessage = (untypedResponse as ErrorMessage)) != null)
				{
					callback(errorMessage.Error);
				}
			});
			this.Send(new EmailValidation_ClFe(token, MTSingleton<Localization>.Instance.language));
		}

		/// <summary>
		/// Stand-alone mode reports "NotSupported". Online, the result starts as "Canceled", so if
		/// cancellation wins the wait, the callback receives that result. Responses that arrive
		/// after cancellation are ignored. A success adds the provider to PlayerData, creating the
		/// set if needed.
		/// </summary>
		public void LinkOAuth(OAuthProvider oauthProvider, string oauthCode, CancellationToken cancel, Action<XResult> callback)
		{
			if (this.IsStandAlone)
			{
				if (callback != null)
				{
					callback(XResult.FromError("NotSupported"));
					return;
				}
			}
			else
			{
				XResult result = XResult.FromError("Canceled");
				YieldInstructionBasic receivedResponseYieldInstruction = new YieldInstructionBasic(true);
				ulong token = RegisterMessageHandler(this, delegate(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
				{
					if (cancel.IsCancellationRequested)
					{
						return;
					}
					string text = null;
					if (untypedResponse is SuccessMessage)
					{
						XHashSet.GetOrCreate<OAuthProvider>(ref this.PlayerData.LinkedOAuthProviders).Add(oauthProvider);
						this.onGuestAccountRegistered();
					}
					else
					{
						ErrorMessage errorMessage;
						if ((errorMessage = (untypedResponse as ErrorMessage)) != null)
						{
							text = errorMessage.Error;
						}
						else
						{
							XDebug.LogWarning("Unhandled response: {0}", untypedResponse);
							text = "InternalError";
						}
					}
					result = ((text != null) ? XResult.FromError(text) : XResult.SuccessInstance);
					receivedResponseYieldInstruction.keepWaiting = false;
				});
				this.Send(new LinkOAuthProvider_ClFe(token, oauthProvider, oauthCode));
				AnyYieldInstruction yieldInstruction = new AnyYieldInstruction(new IYieldInstruction[]
				{
					receivedResponseYieldInstruction,
					YieldInstructionAdapter.Create(cancel)
				});
				// The callback runs once, after either the response or the cancellation finishes
				// the combined wait.
				WaitAndCall(yieldInstruction, delegate()
				{
					callback(result);
				});
			}
		}

		/// <summary>
		/// Runs the wait as a coroutine on this component and returns the Coroutine so the caller
		/// can stop it.
		/// </summary>
		private UnityEngine.Coroutine WaitAndCall(IYieldInstruction yieldInstruction, System.Action callback)
		{
			return base.StartCoroutine(this.DoWaitAndCall(yieldInstruction, callback));
		}
	}
}
