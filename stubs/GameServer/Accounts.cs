// The game server's stand-in (not the real server rebuilt): the accounts and signing in. Each account's data is kept in
// memory, made from the default player (DefaultPlayer.json) through the game's own PlayerSaveData and PlayerData; the
// answers are read from it. A guest signs in with its password; an account of the website (Website.cs: its email,
// name and password, registered there or linked to a guest's account from the profile) signs in with its email and
// password, or with the token that the website gave. OAuth is an outside service: a link code is never completed here;
// an account is linked to Twitch only by a test's own call (LinkTwitch), as the browser's OAuth step would. No email is
// sent and there is no two-factor step. The server's game settings go to the player at sign-in. The
// player's changes to the account (name, difficulty, hints, settings, survey, notifications seen) are kept in its data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private readonly Dictionary<DBID, Account> accounts = new Dictionary<DBID, Account>();

		/// <summary>An account: the player's data, the guest's password, the website's password (of Data.Email) and game
		/// login token, and the session signed in to it.</summary>
		private class Account
		{
			public PlayerData Data;
			public string GuestPassword;
			public string Password;
			public string LoginToken;
			public string LinkCode;
			public Session Session;
			public string TwitchId;
			public string TwitchToken;
			public DateTime TwitchTokenExpiry;
		}

		private void registerAccounts()
		{
			On<ClientHelloMessage>((session, hello) => session.Reply(hello, new GreetingsMessage { ServerTimeUtc = DateTime.UtcNow }), false);
			On<CreateGuestAccountMessage_ClFe>(createGuestAccount, false);
			On<LoginAsGuestMessage_ClFe>(loginAsGuest, false);
			On<LoginWithTokenMessage>(loginWithToken, false);
			On<LoginWithPasswordMessage>(loginWithPassword, false);
			On<LinkRegisterRhinoAccount_ClFe>(linkRegisterRhinoAccount);
			On<LoginWithReconnectTokenMessage>(loginWithReconnectToken, false);
			On<PingMessage_ClFe>((session, ping) => session.SendUnreliable(new PingMessage_FeCl { Time = ping.Time, Pl = accounts.Values.Count(a => a.Session != null) }), false);
			On<LogMessage>((session, log) => XDebug.Log("GameServer: {0} logs: {1}", session.Account.Data.AccountId, log.Message));
			On<LogoutMessage>(logout);
			On<GetPlayerDataMessage>((session, request) => session.Reply(request, new PlayerDataMessage(0, session.Account.Data)));
			On<GetCollectionMessage>((session, request) => session.Reply(request, new CollectionDataMessage { Collection = session.Account.Data.Collection }));
			On<GetDeckListMessage>((session, request) => session.Reply(request, new DeckListDataMessage { DeckList = session.Account.Data.DeckList }));
			On<GetDeckMessage>(getDeck);
			On<GetAllDecksMessage>((session, request) => session.Reply(request, new AllDecksDataMessage { Decks = session.Account.Data.DeckList.Decks.Where(deck => !request.Known.Contains(deck.Dbid)).ToList() }));
			On<InventoryGet_ClFe>((session, request) => session.Reply(request, new InventoryGetResponse_FeCl(0, session.Account.Data.Inventory)));
			On<TwitchTokenGet_ClFe>(twitchToken);
			On<EmailValidation_ClFe>((session, request) => session.Reply(request, string.IsNullOrEmpty(session.Account.Data.Email) ? (NetMessage)new ErrorMessage(0, "ErrorNoEmail") : new SuccessMessage()));
			On<LinkOAuthProviderBrowser_ClFe>((session, request) =>
			{
				session.Account.LinkCode = newSecret().Substring(0, 8);
				session.Reply(request, new LinkOAuthProviderBrowserResponse_FeCl { LinkCode = session.Account.LinkCode });
			});
			registerAccountChanges();
		}

		// The player's changes to the account, kept in its data as the client keeps them in its own (the profile's name,
		// the options' and the welcome's difficulty, the hints shown, the tooltips' settings, the welcome's survey, a
		// login notification seen); only the name's change is answered, as the client waits for it.
		private void registerAccountChanges()
		{
			On<ChangePlayerNameMessage>(changePlayerName);
			On<SetDifficultyMessage>((session, request) => session.Account.Data.Difficulty = request.Difficulty);
			On<SetHintMessage>((session, request) =>
			{
				SHints hints = session.Account.Data.Hints ?? (session.Account.Data.Hints = new SHints());
				if (request.Hint == null)
				{
					hints.Clear();
				}
				else
				{
					hints.Add(request.Hint.Value, out _);
				}
			});
			On<SetUserSettingsMessage>((session, request) => session.Account.Data.UserSettings = request.UserSettings);
			On<PlayerSurveyMessage>((session, request) => session.Account.Data.PlayerSurvey = request.PlayerSurvey);
			// each answer of the welcome's survey, which no player data holds (the whole survey follows at its end)
			On<PlayerSurveyIncrementalMessage>((session, request) => XDebug.Log("GameServer: {0} answers the survey's {1}: {2}", session.Account.Data.AccountId, request.Stage, request.ResponseKey));
			On<LoginNotificationAcknowledged_ClFe>((session, request) => SLoginNotificationController.AcknowledgeNotification(XDebug.LogInstance, request.LoginNotificationGuid, session.Account.Data));
		}

		// The name, checked as the profile checks it (AccountDataShared, with the game settings' banned words).
		private void changePlayerName(Session session, ChangePlayerNameMessage request)
		{
			var filter = new ChatFilter(new GameSettingsHandleSimple(XDebug.LogInstance) { GameSettings = serverSettings.GameSettings });
			List<string> errors = AccountDataShared.ValidatePlayerName(filter, request.Name);
			if (errors.Count > 0)
			{
				session.Reply(request, new ErrorMessage(0, errors[0]));
				return;
			}
			session.Account.Data.Name = request.Name;
			XDebug.Log("GameServer: {0} is now [{1}]", session.Account.Data.AccountId, session.Account.Data.Name);
			session.Reply(request, new SuccessMessage());
		}

		private static string newSecret()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
		}

		// A new account of the name, made from the default player.
		private Account newAccount(string name)
		{
			var data = new PlayerData();
			PlayerSaveData save = PlayerSaveData.LoadDefaultPlayer();
			save.fixDeckDbids();
			data.ReadFromPlayerSave(save);
			data.AccountId = DBID.Generate(DBID.Class.Player);
			data.Name = name;
			matchHistoryOf(data);
			foreach (Deck deck in data.DeckList.Decks)
			{
				deck.Validate(data.Collection, data.PlayerModifiers, false, serverSettings.GameSettings);
			}
			var account = new Account { Data = data };
			accounts[data.AccountId] = account;
			return account;
		}

		private void createGuestAccount(Session session, CreateGuestAccountMessage_ClFe request)
		{
			Account account = newAccount("Guest" + (accounts.Count + 1));
			PlayerData data = account.Data;
			data.SetFlag(PlayerDataStatusFlags.IsGuestAccount);
			account.GuestPassword = newSecret();
			XDebug.Log("GameServer: new guest account {0} [{1}]", data.AccountId, data.Name);
			session.Reply(request, new CreateGuestAccountResponseMessage_FeCl { AccountId = data.AccountId, Password = account.GuestPassword });
		}

		private void loginAsGuest(Session session, LoginAsGuestMessage_ClFe request)
		{
			Account account;
			if (!accounts.TryGetValue(request.AccountId, out account) || account.GuestPassword != request.Password)
			{
				session.Reply(request, new ErrorMessage(0, "ErrorInvalidPassword"));
				return;
			}
			signIn(session, request, account, null);
		}

		// The website's account, with the game login token that registering (or a remembered sign-in) gave.
		private void loginWithToken(Session session, LoginWithTokenMessage request)
		{
			Account account;
			if (!accounts.TryGetValue(request.AccountId, out account) || account.LoginToken == null || account.LoginToken != request.LoginToken)
			{
				session.Reply(request, new LoginResponseMessage { Result = "Login InvalidToken" });
				return;
			}
			signIn(session, request, account, null);
		}

		// The website's account of the email, with its password (the password's UTF-8 bytes); remembered, the player gets
		// its game login token to sign in with next time.
		private void loginWithPassword(Session session, LoginWithPasswordMessage request)
		{
			Account account = accountOfEmail(request.Email);
			if (account == null || account.Password != Encoding.UTF8.GetString(request.Password))
			{
				session.Reply(request, new ErrorMessage(0, "ErrorInvalidPassword"));
				return;
			}
			signIn(session, request, account, request.RememberMe ? account.LoginToken : null);
		}

		// The guest's account registered on the website with the email and password and linked to it (the provider Rhino,
		// the profile's ObvaBex): it is a guest's no more. An empty email or password, or a used email, is refused.
		private void linkRegisterRhinoAccount(Session session, LinkRegisterRhinoAccount_ClFe request)
		{
			string error = string.IsNullOrEmpty(request.Email) || string.IsNullOrEmpty(request.Password) ? "ErrorEmailOrPasswordEmpty" : accountOfEmail(request.Email) != null ? "ErrorEmailInUse" : null;
			if (error != null)
			{
				session.Reply(request, new ErrorMessage(0, error));
				return;
			}
			Account account = session.Account;
			registerOnWebsite(account, request.Email, request.Password);
			XHashSet.GetOrCreate(ref account.Data.LinkedOAuthProviders).Add(OAuthProvider.Rhino);
			account.Data.SetFlag(PlayerDataStatusFlags.IsGuestAccount, false);
			session.Reply(request, new SuccessMessage());
		}

		private void signIn(Session session, NetMessage request, Account account, string validationToken)
		{
			if (account.Session != null && account.Session != session)
			{
				// signed in elsewhere: that session ends
				account.Session.Account = null;
				account.Session.Connection?.Close();
			}
			session.Account = account;
			account.Session = session;
			session.ReconnectToken = BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8)) | 1;
			PlayerData data = account.Data;
			XDebug.Log("GameServer: {0} [{1}] signed in", data.AccountId, data.Name);
			session.Reply(request, new LoginResponseMessage { Result = "Login OK", Id = data.AccountId, Name = data.Name, Portrait = data.Portrait, ReconnectToken = session.ReconnectToken, ValidationToken = validationToken });
			session.Send(new GameSettingsMessage(0, serverSettings.GameSettings));
			sendSocial(account);
		}

		// The connection was dropped: the new one takes the account's session on, with a new token, and gets what it missed.
		private void loginWithReconnectToken(Session fresh, LoginWithReconnectTokenMessage request)
		{
			Account account;
			if (!accounts.TryGetValue(request.AccountId, out account) || account.Session == null || account.Session.ReconnectToken != request.ReconnectToken)
			{
				fresh.SendUnreliable(new ReconnectResponseMessage { Status = "Reconnect InvalidToken" });
				return;
			}
			Session session = account.Session;
			Connection connection = fresh.Connection;
			if (session.Connection != null && session.Connection != connection)
			{
				session.Connection.Close();
			}
			session.Connection = connection;
			connection.Session = session;
			session.ReconnectToken = BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8)) | 1;
			XDebug.Log("GameServer: {0} reconnected", request.AccountId);
			session.SendUnreliable(new ReconnectResponseMessage { Status = "Reconnect OK", ReconnectToken = session.ReconnectToken, AckSeq = session.ReceivedSeq });
			session.ResendAfter(request.LastRecvSeq);
		}

		private void logout(Session session, LogoutMessage request)
		{
			XDebug.Log("GameServer: {0} signed out", session.Account.Data.AccountId);
			session.Account.Session = null;
			session.Account = null;
		}

		// The linked Twitch account's id and an access token (a new one once it has expired); no id when none is linked.
		private void twitchToken(Session session, TwitchTokenGet_ClFe request)
		{
			Account account = session.Account;
			if (account.TwitchId != null && DateTime.UtcNow >= account.TwitchTokenExpiry)
			{
				newTwitchToken(account);
			}
			session.Reply(request, account.TwitchId == null ? new TwitchTokenGetResponse_FeCl() : new TwitchTokenGetResponse_FeCl { Id = account.TwitchId, AccessToken = account.TwitchToken, Expiry = account.TwitchTokenExpiry - DateTime.UtcNow });
		}

		private static void newTwitchToken(Account account)
		{
			account.TwitchToken = newSecret();
			account.TwitchTokenExpiry = DateTime.UtcNow + TimeSpan.FromHours(4);
		}

		/// <summary>Only a test calls this: the account is linked to a Twitch account of its own, as the browser's OAuth step
		/// would, and its player told (the link, then the player's data that holds it).</summary>
		public void LinkTwitch(DBID accountId)
		{
			post(() =>
			{
				Account account = accounts[accountId];
				account.TwitchId = BitConverter.ToUInt32(RandomNumberGenerator.GetBytes(4)).ToString();
				newTwitchToken(account);
				XHashSet.GetOrCreate(ref account.Data.LinkedOAuthProviders).Add(OAuthProvider.Twitch);
				account.Data.SetFlag(PlayerDataStatusFlags.IsGuestAccount, false);
				account.Session?.Send(new LinkOAuthProviderBrowserLinked_FeCl { OAuthProvider = OAuthProvider.Twitch });
				account.Session?.Send(new PlayerDataMessage(0, account.Data));
			});
		}

		/// <summary>Only a test calls this: the Twitch extension's pub-sub that the game settings name (a listener of the test's).</summary>
		public void SetTwitchOverlayPubSubUrlBase(string urlBase)
		{
			post(() => serverSettings.GameSettings.TwitchOverlayPubSubUrlBase = urlBase);
		}

		private void getDeck(Session session, GetDeckMessage request)
		{
			Deck deck = session.Account.Data.DeckList.Get(request.DeckId);
			session.Reply(request, deck != null ? (NetMessage)new DeckDataMessage { Deck = deck } : new ErrorMessage(0, "ErrorNoDeck"));
		}
	}
}
