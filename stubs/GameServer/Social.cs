// The game server's stand-in (not the real server rebuilt): the social side. Each account's social state is kept here by
// account id: the players it follows (with its flags: favourite, or blocked in place of a follow), the challenge it sent
// and the challenges it received. After an action each of the two players gets its state again (ClientSocial_FeCl, also
// sent at sign-in); then the action is answered with the action done (SocialAction_FeCl) and the other is told
// (SocialNotify_FeCl). The players one can find are the accounts the stand-in knows; another player's profile is built
// from that account's data. An accepted challenge ends here: both players are told to queue for its game
// (QueueChallengeGame_FeCl), whose match the matchmaking makes: a 1v1 challenge's, or a 2v2 one's with the two players
// in their places (facing each other, or allies when the challenge asked for an ally), AI players in the others.
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private readonly Dictionary<DBID, SocialState> socials = new Dictionary<DBID, SocialState>();
		/// <summary>The match groups of the 2v2 challenges that ask the other player to be the player's ally.</summary>
		private readonly HashSet<DBID> allyChallenges = new HashSet<DBID>();

		/// <summary>An account's social state: the players it follows or blocks, the challenge it sent, its challengers by account.</summary>
		private class SocialState
		{
			public readonly Dictionary<DBID, SocialFlags> Following = new Dictionary<DBID, SocialFlags>();
			public Challenge CurrentChallenge;
			public readonly Dictionary<DBID, Challenger> Challengers = new Dictionary<DBID, Challenger>();
		}

		private void registerSocial()
		{
			On<SocialAction_ClFe>(socialAction);
			On<SocialFindPlayer_ClFe>(findPlayer);
			On<GetPlayerProfile_ClFe>(getPlayerProfile);
		}

		private SocialState socialOf(DBID accountId)
		{
			SocialState state;
			if (!socials.TryGetValue(accountId, out state))
			{
				socials[accountId] = state = new SocialState();
			}
			return state;
		}

		/// <summary>The player as another's list shows them: name, portrait, the flags given, online or not.</summary>
		private ClientSocialFriend friend(DBID accountId, SocialFlags flags)
		{
			Account account = accounts[accountId];
			return new ClientSocialFriend
			{
				AccountId = accountId,
				Name = account.Data.Name,
				Pic = account.Data.Portrait,
				Flags = flags,
				LastOnline = account.Session != null ? DateTime.MaxValue : DateTime.MinValue,
			};
		}

		private static SocialFlags flagsOf(SocialState state, DBID accountId)
		{
			SocialFlags flags;
			return state.Following.TryGetValue(accountId, out flags) ? flags : SocialFlags.None;
		}

		/// <summary>Sends the signed-in player their state: whom they follow or block, who follows them (with their flags), the challenges.</summary>
		private void sendSocial(Account account)
		{
			DBID id = account.Data.AccountId;
			SocialState state = socialOf(id);
			var social = new Social
			{
				CurrentChallenge = state.CurrentChallenge,
				Challengers = new Dictionary<DBID, Challenger>(state.Challengers),
				Following = state.Following.Select(pair => friend(pair.Key, pair.Value)).ToList(),
				Followers = socials.Where(pair => pair.Value.Following.ContainsKey(id) && (pair.Value.Following[id] & SocialFlags.Blocked) == 0)
					.Select(pair => friend(pair.Key, pair.Value.Following[id])).ToList(),
			};
			account.Session?.Send(new ClientSocial_FeCl { AccountId = id, Social = social });
		}

		private void socialAction(Session session, SocialAction_ClFe request)
		{
			Account me = session.Account;
			DBID myId = me.Data.AccountId;
			SocialState mine = socialOf(myId);
			// a cancel names the match group of the player's challenge: the other is the player challenged in it
			DBID otherId = request.Action != SocialAction.CancelChallenge ? request.AccountId : socials
				.FirstOrDefault(pair => pair.Value.Challengers.ContainsKey(myId) && pair.Value.Challengers[myId].MatchGroupId == request.MatchGroupId).Key;
			Account other;
			if (!accounts.TryGetValue(otherId, out other) || other == me)
			{
				XDebug.LogWarning("GameServer: {0} on no other player ({1})", request.Action, otherId);
				return;
			}
			SocialState theirs = socialOf(otherId);
			SocialFlags flags;
			bool listed = mine.Following.TryGetValue(otherId, out flags);
			bool blocked = (flags & SocialFlags.Blocked) != 0;
			// the player's challenge of the other, as the other has it; the other's challenge of the player
			Challenger sent, received;
			theirs.Challengers.TryGetValue(myId, out sent);
			mine.Challengers.TryGetValue(otherId, out received);
			SocialNotify? told = null;
			switch (request.Action)
			{
				case SocialAction.Follow when !listed:
					mine.Following[otherId] = SocialFlags.None;
					told = SocialNotify.FollowedBy;
					break;
				case SocialAction.Unfollow when listed && !blocked:
				case SocialAction.Unblock when blocked:
					mine.Following.Remove(otherId);
					break;
				case SocialAction.Block:
					mine.Following[otherId] = SocialFlags.Blocked;
					break;
				case SocialAction.Favorite when listed && !blocked:
					mine.Following[otherId] = flags | SocialFlags.Favorite;
					break;
				case SocialAction.Unfavorite when listed && !blocked:
					mine.Following[otherId] = flags & ~SocialFlags.Favorite;
					break;
				case SocialAction.Challenge1v1 when mine.CurrentChallenge == null && sent == null && other.Session != null:
				case SocialAction.Challenge2v2 when mine.CurrentChallenge == null && sent == null && other.Session != null:
				case SocialAction.Challenge2v2Ally when mine.CurrentChallenge == null && sent == null && other.Session != null:
					bool versus = request.Action == SocialAction.Challenge1v1;
					mine.CurrentChallenge = new Challenge { MatchGroupId = DBID.Generate(DBID.Class.Other), MatchType = versus ? MatchType.Versus : MatchType.TwoHG };
					theirs.Challengers[myId] = new Challenger { Other = new NameIdPair(myId, me.Data.Name), MatchGroupId = mine.CurrentChallenge.MatchGroupId, MatchType = mine.CurrentChallenge.MatchType };
					told = versus ? SocialNotify.Challenged1v1By : request.Action == SocialAction.Challenge2v2 ? SocialNotify.Challenged2v2By : SocialNotify.Challenged2v2AllyBy;
					if (request.Action == SocialAction.Challenge2v2Ally)
					{
						allyChallenges.Add(mine.CurrentChallenge.MatchGroupId);
					}
					break;
				case SocialAction.CancelChallenge when mine.CurrentChallenge != null && mine.CurrentChallenge.MatchGroupId == request.MatchGroupId:
					theirs.Challengers.Remove(myId);
					mine.CurrentChallenge = null;
					told = SocialNotify.CancelChallengeBy;
					break;
				case SocialAction.AcceptChallenge when received != null && !received.Accepted && theirs.CurrentChallenge?.MatchGroupId == received.MatchGroupId:
					received.Accepted = true;
					told = SocialNotify.AcceptChallengeBy;
					break;
				case SocialAction.DeclineChallenge when received != null:
					mine.Challengers.Remove(otherId);
					if (theirs.CurrentChallenge?.MatchGroupId == received.MatchGroupId)
					{
						theirs.CurrentChallenge = null;
					}
					told = SocialNotify.DeclineChallengeBy;
					break;
				default:
					XDebug.LogWarning("GameServer: {0} refused {1} on {2}", myId, request.Action, otherId);
					return;
			}
			// each player's state comes before what it is told
			sendSocial(me);
			sendSocial(other);
			session.Send(new SocialAction_FeCl { Action = request.Action, Other = friend(otherId, flagsOf(mine, otherId)) });
			if (told.HasValue)
			{
				other.Session?.Send(new SocialNotify_FeCl(0, told.Value, friend(myId, flagsOf(theirs, myId))));
			}
			if (request.Action == SocialAction.AcceptChallenge)
			{
				// the challenger and the player queue for the challenge's game, each with their equipped deck
				foreach (Account player in new[] { other, me })
				{
					player.Session?.Send(new QueueChallengeGame_FeCl { MatchGroupId = received.MatchGroupId, DeckId = player.Data.EquippedDeckId, ChallengerId = otherId });
				}
				// the challenger in the first place; the player facing them, or beside them as the ally asked for
				putChallengeOnDeck(received.MatchType, received.MatchGroupId, new[] { other, me }, new[] { 0, allyChallenges.Remove(received.MatchGroupId) ? 1 : seatCount(received.MatchType) / 2 });
			}
		}

		// The challenge's game starts: the challenge is over for both players.
		private void endChallenge(DBID matchGroupId)
		{
			foreach (var pair in socials.Where(pair => pair.Value.CurrentChallenge?.MatchGroupId == matchGroupId).ToList())
			{
				pair.Value.CurrentChallenge = null;
				foreach (var challenged in socials.Where(other => other.Value.Challengers.Remove(pair.Key)).ToList())
				{
					sendSocial(accounts[challenged.Key]);
				}
				sendSocial(accounts[pair.Key]);
			}
		}

		private void findPlayer(Session session, SocialFindPlayer_ClFe request)
		{
			var found = accounts.Values.Where(account => account != session.Account && (!request.OnlineOnly || account.Session != null)
				&& ClientSocial.DefaultNameFilter(account.Data.Name, request.Filter));
			session.Reply(request, new SocialFindPlayerResults_FeCl { Results = found.Take(request.MaxResults).Select(account => new NameIdPair(account.Data.AccountId, account.Data.Name)).ToList() });
		}

		private void getPlayerProfile(Session session, GetPlayerProfile_ClFe request)
		{
			Account account;
			if (!accounts.TryGetValue(request.PlayerId, out account))
			{
				session.Reply(request, new ErrorMessage(0, "ErrorNoPlayer"));
				return;
			}
			PlayerProfileData profile = account.Data.GetProfileData();
			profile.Online = account.Session != null;
			session.Reply(request, new GetPlayerProfile_FeCl { Data = profile });
		}
	}
}
