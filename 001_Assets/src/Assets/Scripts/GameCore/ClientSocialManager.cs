/*
 * Keeps the client's social state. It holds a table of known players fed by match history, the
 * league ladder, game setups, the server's social data and notifications. It holds a map of
 * players' live games, filled by EnterGame notifications and emptied by ExitGame or Logout. It
 * holds a log of at most 100 notifications, fanned out to registered popups and the social log
 * panel. Player actions go to the server through send unless the client is stand-alone. Challenge
 * state is read from the ClientController's social data each time, not stored here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The client's side of the social features: the players it has met (friends, opponents, the league's ladder) by id,
	/// the player's actions on other players and challenges (sent to the server), and the social notifications: kept in a
	/// log and shown by the notification popups that register with it.
	/// </summary>
	public class ClientSocialManager : GlobalSingleton<ClientSocialManager>
	{
		/// <summary>A notification of the social log and when it came.</summary>
		public class Notification
		{
			public SocialNotify_FeCl Data;
			public DateTime Time;
		}

		/// <summary>
		/// The latest name, picture and time seen of one account.
		/// </summary>
		private class KnownPlayer
		{
			public string Name;
			public GUID Pic;
			public DateTime LastSeen;
		}

		/// <summary>
		/// Once the log holds this many, each new notification drops the oldest.
		/// </summary>
		private const int MaxNotifications = 100;

		private readonly Dictionary<DBID, KnownPlayer> knownPlayers = new Dictionary<DBID, KnownPlayer>();
		private readonly List<SocialNotification> popups = new List<SocialNotification>();
		private readonly List<Notification> notifications = new List<Notification>();
		/// <summary>
		/// Account id to the id of the game that account is playing, for WatchMatch.
		/// </summary>
		private readonly Dictionary<DBID, DBID> liveGames = new Dictionary<DBID, DBID>();

		public List<Notification> Notifications
		{
			get { return notifications; }
		}

		/// <summary>
		/// Read anew on each use and checked for null by each caller.
		/// </summary>
		private static Social social
		{
			get { return GlobalSingleton<ClientController>.Instance.Social; }
		}

		/// <summary>
		/// Registered popups are not touched here.
		/// </summary>
		public void Clear()
		{
			knownPlayers.Clear();
			notifications.Clear();
			liveGames.Clear();
		}

		#region Players met
		/// <summary>
		/// Invalid or mob accounts and empty names are ignored. The name is always replaced, the
		/// picture only by a valid one, and LastSeen only moves later.
		/// </summary>
		private void remember(DBID accountId, string name, GUID pic, DateTime seen)
		{
			if (!accountId.IsValid || accountId.IsMob || string.IsNullOrEmpty(name))
			{
				return;
			}
			KnownPlayer known;
			if (!knownPlayers.TryGetValue(accountId, out known))
			{
				known = new KnownPlayer();
				knownPlayers.Add(accountId, known);
			}
			known.Name = name;
			if (pic.IsValid)
			{
				known.Pic = pic;
			}
			// A player seen at 10:00 and then met on the ladder with default(DateTime) keeps
			// 10:00.
			if (seen > known.LastSeen)
			{
				known.LastSeen = seen;
			}
		}

		public bool Lookup(DBID accountId, out string name, out DateTime lastSeen)
		{
			KnownPlayer known;
			if (knownPlayers.TryGetValue(accountId, out known))
			{
				name = known.Name;
				lastSeen = known.LastSeen;
				return true;
			}
			name = null;
			lastSeen = default(DateTime);
			return false;
		}

		/// <summary>The player's name and picture (and, as a number, when the client last saw them: ticks of UTC).</summary>
		public bool Lookup(DBID accountId, out string name, out GUID pic, out long lastSeenTicks)
		{
			KnownPlayer known;
			if (knownPlayers.TryGetValue(accountId, out known))
			{
				name = known.Name;
				pic = known.Pic;
				lastSeenTicks = known.LastSeen.Ticks;
				return true;
			}
			name = null;
			pic = GUID.Invalid;
			lastSeenTicks = 0;
			return false;
		}

		public void ProcessMatchHistory(MatchHistory matchHistory)
		{
			if (matchHistory == null || matchHistory.Matches == null)
			{
				return;
			}
			foreach (var match in matchHistory.Matches)
			{
				if (match.Players == null)
				{
					continue;
				}
				foreach (var player in match.Players)
				{
					// Each player is marked as seen at the time of the match.
					remember(player.Id, player.Name, player.Pic, match.Time);
				}
			}
		}

		public void ProcessLeagueInfo(LeagueInfo leagueInfo)
		{
			if (leagueInfo == null || leagueInfo.Ladder == null)
			{
				return;
			}
			foreach (var entry in leagueInfo.Ladder)
			{
				// The ladder gives no time, so default(DateTime) never lowers a known LastSeen.
				remember(entry.Id, entry.Name, entry.Pic, default(DateTime));
			}
		}

		public void ProcessGameSetup(GameSetup gameSetup)
		{
			if (gameSetup == null || gameSetup.players == null)
			{
				return;
			}
			foreach (var player in gameSetup.players)
			{
				// Players of the starting game are seen now.
				remember(player.id, player.name, player.portrait, DateTime.UtcNow);
			}
		}

		/// <summary>
		/// The server sent the player's social data: the friends (followed and followers, seen when last online) and the
		/// challengers become known players; the open community panel shows it.
		/// </summary>
		public void ReceiveSocial()
		{
			if (social == null)
			{
				return;
			}
			// Following and followers are joined, with a null list read as empty; a player on both
			// lists is remembered twice with the same result.
			foreach (var friend in (social.Following ?? new List<ClientSocialFriend>()).Concat(social.Followers ?? new List<ClientSocialFriend>()))
			{
				remember(friend.AccountId, friend.Name, friend.Pic, friend.LastOnline);
			}
			// The community panel refreshes only when it exists and is active.
			if (CommunityPanel.IsInstantiated && CommunityPanel.Instance.IsActive())
			{
				CommunityPanel.Instance.Refresh();
			}
			if (social.Challengers == null)
			{
				return;
			}
			foreach (var entry in social.Challengers)
			{
				if (entry.Value.Other != null)
				{
					// Challengers are remembered without a picture.
					remember(entry.Value.Other.AccountId, entry.Value.Other.Name, GUID.Invalid, DateTime.UtcNow);
				}
			}
		}
		#endregion

		#region Actions and challenges
		public bool IsBlocking(DBID accountId)
		{
			return social != null && social.IsBlocking(accountId);
		}

		/// <summary>The player has challenged this player, or this player has challenged the player.</summary>
		public bool IsChallenging(DBID accountId)
		{
			MatchType matchType;
			bool isChallengingAlly, isAccepted;
			// A challenge exists exactly when Challengers has an entry under this account id.
			return TryGetChallengeInfo(accountId, out matchType, out isChallengingAlly, out isAccepted);
		}

		public bool TryGetChallengeInfo(DBID accountId, out MatchType matchType, out bool isChallengingAlly, out bool isAccepted)
		{
			matchType = MatchType.None;
			isChallengingAlly = false;
			isAccepted = false;
			Challenger challenger;
			if (social == null || social.Challengers == null || !social.Challengers.TryGetValue(accountId, out challenger))
			{
				return false;
			}
			matchType = challenger.MatchType;
			// An ally challenge is a TwoHG challenge whose Other is this same account.
			isChallengingAlly = challenger.MatchType == MatchType.TwoHG && challenger.Other != null && challenger.Other.AccountId == accountId;
			isAccepted = challenger.Accepted;
			return true;
		}

		/// <summary>Another player may be challenged when the player is signed in, not in a queue, and neither blocks the other.</summary>
		public bool CanChallenge(DBID accountId)
		{
			var client = GlobalSingleton<ClientController>.Instance;
			// The account must also be valid, not a mob, not the player's own, and not already in
			// a challenge.
			return client.IsLoggedIn && !client.IsStandAlone && accountId.IsValid && !accountId.IsMob && accountId != client.AccountId
				&& !client.InMatchQueue && !IsBlocking(accountId) && !IsChallenging(accountId);
		}

		public void PerformSocialAction(SocialAction action, string name, DBID accountId, GUID pic, DateTime time)
		{
			// No match group is attached to a plain action.
			send(action, name, accountId, pic, time, DBID.Invalid);
		}

		private void send(SocialAction action, string name, DBID accountId, GUID pic, DateTime time, DBID matchGroupId)
		{
			var client = GlobalSingleton<ClientController>.Instance;
			// Stand-alone clients only log the action and send nothing.
			if (client.IsStandAlone)
			{
				XDebug.Log("Stand-alone: no social action {0} on {1}", action, accountId);
				return;
			}
			client.Send(new SocialAction_ClFe(0, action, name, accountId, pic, time, matchGroupId));
		}

		/// <summary>Asks which challenge (1v1 or 2v2) to send this player, then calls back with it.</summary>
		public void ConfirmChallenge(DBID accountId, Action<SocialAction> onConfirm)
		{
			string name;
			DateTime seen;
			// An unknown player leaves name null, which the dialog shows as an empty string.
			Lookup(accountId, out name, out seen);
			// Each button hides the dialog by its token before calling back; Cancel only hides it.
			GameDialog.Show(Localization.GetFormatted("Social_ConfirmChallenge", name ?? string.Empty),
				Localization.Get("Social_Challenge1v1"), tok => { GameDialog.Hide(tok); onConfirm?.Invoke(SocialAction.Challenge1v1); },
				Localization.Get("Social_Challenge2v2"), tok => { GameDialog.Hide(tok); onConfirm?.Invoke(SocialAction.Challenge2v2); },
				Localization.Get("Cancel"), tok => GameDialog.Hide(tok));
		}

		public void ConfirmBlock(DBID accountId, Action onConfirm)
		{
			string name;
			DateTime seen;
			Lookup(accountId, out name, out seen);
			GameDialog.Show(Localization.GetFormatted("Social_ConfirmBlock", name ?? string.Empty),
				Localization.Get("OK"), tok => { GameDialog.Hide(tok); onConfirm?.Invoke(); },
				Localization.Get("Cancel"), tok => GameDialog.Hide(tok));
		}

		public void AcceptChallenge(DBID challengerId)
		{
			// The name comes from the known players and is null for an unknown one.
			send(SocialAction.AcceptChallenge, nameOf(challengerId), challengerId, GUID.Invalid, DateTime.UtcNow, DBID.Invalid);
		}

		public void DeclineChallenge(DBID challengerId)
		{
			send(SocialAction.DeclineChallenge, nameOf(challengerId), challengerId, GUID.Invalid, DateTime.UtcNow, DBID.Invalid);
		}

		/// <summary>Cancels the player's own challenge of this match group.</summary>
		public void CancelChallenge(DBID matchGroupId)
		{
			// Only the match group identifies this challenge, so the name and account are left
			// empty.
			send(SocialAction.CancelChallenge, null, DBID.Invalid, GUID.Invalid, DateTime.UtcNow, matchGroupId);
		}

		/// <summary>Cancels the challenge sent to this player.</summary>
		public void CancelChallenge(string name, DBID accountId, GUID pic, DBID matchGroupId)
		{
			send(SocialAction.CancelChallenge, name, accountId, pic, DateTime.UtcNow, matchGroupId);
		}

		/// <summary>Watches the live game of this player (known from the social notifications), sent back as a replay.</summary>
		public void WatchMatch(DBID accountId)
		{
			var client = GlobalSingleton<ClientController>.Instance;
			DBID gameId;
			// With no live game known for the account, the call only logs.
			if (client.IsStandAlone || !liveGames.TryGetValue(accountId, out gameId))
			{
				XDebug.Log("WatchMatch: no live game of {0}", accountId);
				return;
			}
			// The handler's token goes in the request, so the response comes back here. A replay
			// is played for this account, and an error message is shown in a dialog.
			ulong token = client.RegisterMessageHandler(this, (response, context) =>
			{
				var replay = response as Replay_FeCl;
				if (replay != null)
				{
					client.HandleReplayMessage(replay, accountId);
				}
				else if (response is ErrorMessage error)
				{
					GameDialog.ShowOk(Localization.TryLocalize(error.Error));
				}
			});
			client.Send(new Replay_ClFe(token, gameId));
		}

		private string nameOf(DBID accountId)
		{
			string name;
			DateTime seen;
			return Lookup(accountId, out name, out seen) ? name : null;
		}
		#endregion

		#region Server messages
		/// <summary>The server did the player's action on another player: the log and the popups show it as the player's own (Follow: following them).</summary>
		public bool HandleSocialActionMessage(SocialAction_FeCl message)
		{
			SocialNotify type;
			// Enum.TryParse matches by name, so only an action whose name is also a SocialNotify
			// member makes a log entry. The method still returns true for any non-null message.
			if (XDebug.Verify(message != null) && message.Other != null && Enum.TryParse(message.Action.ToString(), out type))
			{
				// The notification gets a fresh response token, which the popups later use to
				// remove or update it.
				notify(new SocialNotify_FeCl(GlobalSingleton<ClientController>.Instance.GetResponseToken(), type, message.Other), null, null);
			}
			return message != null;
		}

		public bool HandleSocialNotifyMessage(SocialNotify_FeCl message)
		{
			if (!XDebug.Verify(message != null))
			{
				return false;
			}
			if (message.Other != null)
			{
				remember(message.Other.AccountId, message.Other.Name, GUID.Invalid, DateTime.UtcNow);
				var friend = message.Other as ClientSocialFriend;
				// A live game is stored only for EnterGame from a ClientSocialFriend carrying a
				// valid GameId.
				if (message.Type == SocialNotify.EnterGame && friend != null && friend.GameId.IsValid)
				{
					liveGames[friend.AccountId] = friend.GameId;
				}
				else if (message.Type == SocialNotify.ExitGame || message.Type == SocialNotify.Logout)
				{
					liveGames.Remove(message.Other.AccountId);
				}
			}
			notify(message, null, null);
			return true;
		}

		/// <summary>A challenge changed; the server sends the player's social data again with it.</summary>
		public bool HandleSocialChallengeStateUpdateMessage(SocialChallengeStateUpdate_FeCl message)
		{
			// Only the message's presence is checked here; nothing else changes.
			return XDebug.Verify(message != null);
		}
		#endregion

		#region Notifications
		public void RegisterPopup(SocialNotification popup)
		{
			// Null popups and popups already registered are ignored.
			if (popup != null && !popups.Contains(popup))
			{
				popups.Add(popup);
			}
		}

		public void UnregisterPopup(SocialNotification popup)
		{
			popups.Remove(popup);
		}

		private void notify(SocialNotify_FeCl notification, string customText, Action onClick)
		{
			var now = DateTime.UtcNow;
			notifications.Add(new Notification { Data = notification, Time = now });
			// Appended first, then trimmed: with 100 entries already, the 101st pushes index 0
			// out.
			if (notifications.Count > MaxNotifications)
			{
				notifications.RemoveAt(0);
			}
			// The loop runs over a copy, so a popup may register or unregister during
			// AddNotification without breaking it.
			foreach (var popup in popups.ToArray())
			{
				if (popup != null)
				{
					popup.AddNotification(notification, now, customText, onClick);
				}
			}
			if (SocialLogPanel.IsInstantiated)
			{
				SocialLogPanel.Instance.AddNotification(notification, now);
			}
		}

		/// <summary>Takes the notifications of this type off the popups (the queue's state changed).</summary>
		public void RemoveNotificationsOfType(SocialNotify type)
		{
			// The backward loop keeps RemoveAt from skipping the entry after a removed one.
			for (int i = notifications.Count - 1; i >= 0; --i)
			{
				if (notifications[i].Data.Type != type)
				{
					continue;
				}
				foreach (var popup in popups)
				{
					if (popup != null)
					{
						popup.RemoveNotification(notifications[i].Data.Token);
					}
				}
				notifications.RemoveAt(i);
			}
		}

		/// <summary>Shows or updates the one notification of this type (only its text changes while it stays).</summary>
		private void notifyOnce(SocialNotify type, string text, Action onClick)
		{
			// The first log entry of this type is updated in place on every popup; its time in the
			// log stays the same.
			var existing = notifications.Find(n => n.Data.Type == type);
			if (existing != null)
			{
				foreach (var popup in popups)
				{
					if (popup != null)
					{
						popup.UpdateNotification(existing.Data.Token, text, onClick);
					}
				}
				return;
			}
			// A new entry takes a fresh response token, since no server message carries it.
			ulong ticket = GlobalSingleton<ClientController>.Instance.GetResponseToken();
			notify(new SocialNotify_FeCl(ticket, type, null), text, onClick);
		}

		public void NotifyMatchInQueue(MatchType matchType, long timeInQueueMs, int playerCount, Action onClick)
		{
			string text = Localization.GetFormatted(SocialNotification.GetMatchTypeFormatString("SocialNotify_MatchInQueue", matchType),
				TimeSpan.FromMilliseconds(timeInQueueMs).ToString(@"m\:ss"), playerCount);
			notifyOnce(SocialNotify.MatchInQueue, text, onClick);
		}

		public void NotifyMatchOnDeck(MatchType matchType, long expiryMs, Action onClick)
		{
			string text = Localization.GetFormatted(SocialNotification.GetMatchTypeFormatString("SocialNotify_MatchOnDeck", matchType),
				Math.Max(0L, expiryMs / 1000L));
			notifyOnce(SocialNotify.MatchOnDeck, text, onClick);
		}

		public void NotifyChallengePending(MatchType matchType)
		{
			notifyOnce(SocialNotify.ChallengePending, Localization.Get(SocialNotification.GetMatchTypeFormatString("SocialNotify_ChallengePending", matchType)), null);
		}

		public void NotifyNotificationBroadcast(bool localize, string message)
		{
			ulong ticket = GlobalSingleton<ClientController>.Instance.GetResponseToken();
			// The message is a localization key when localize is true; otherwise it is shown as
			// given.
			notify(new SocialNotify_FeCl(ticket, SocialNotify.NotificationBroadcast, null), localize ? Localization.Get(message) : message, null);
		}
		#endregion
	}
}
