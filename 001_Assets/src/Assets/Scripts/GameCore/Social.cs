using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The player's social state sent by the server: the challenge the player sent, the challengers by account, the
	/// players the player follows (or blocks: SocialFlags.Blocked) and the players who follow the player.
	/// </summary>
	[Serializable]
	public class Social
	{
		public Challenge CurrentChallenge;
		public Dictionary<DBID, Challenger> Challengers;
		public List<ClientSocialFriend> Following;
		public List<ClientSocialFriend> Followers;

		public bool IsFollowing(DBID accountId)
		{
			var friend = find(Following, accountId);
			return friend != null && (friend.Flags & SocialFlags.Blocked) == 0;
		}

		public bool IsBlocking(DBID accountId)
		{
			var friend = find(Following, accountId);
			return friend != null && (friend.Flags & SocialFlags.Blocked) != 0;
		}

		/// <summary>Adds to outList the players who follow the player and whose name passes nameFilter, sorted.</summary>
		public void GetFollowersData(List<ClientSocialFriend> outList, Func<string, bool> nameFilter, Comparison<ClientSocialFriend> sort)
		{
			getData(Followers, outList, nameFilter, sort, false);
		}

		/// <summary>Adds to outList the players the player follows (not those blocked) whose name passes nameFilter, sorted.</summary>
		public void GetFollowingData(List<ClientSocialFriend> outList, Func<string, bool> nameFilter, Comparison<ClientSocialFriend> sort)
		{
			getData(Following, outList, nameFilter, sort, true);
		}

		private static ClientSocialFriend find(List<ClientSocialFriend> friends, DBID accountId)
		{
			return friends == null ? null : friends.Find(friend => friend != null && friend.AccountId == accountId);
		}

		private static void getData(List<ClientSocialFriend> friends, List<ClientSocialFriend> outList, Func<string, bool> nameFilter, Comparison<ClientSocialFriend> sort, bool skipBlocked)
		{
			if (!XDebug.Verify(outList != null) || friends == null)
			{
				return;
			}
			int start = outList.Count;
			outList.AddRange(friends.Where(friend => friend != null
				&& !(skipBlocked && (friend.Flags & SocialFlags.Blocked) != 0)
				&& (nameFilter == null || nameFilter(friend.Name))));
			if (sort != null)
			{
				outList.Sort(start, outList.Count - start, Comparer<ClientSocialFriend>.Create(sort));
			}
		}

		/// <summary>Drops the challengers that came without a player, and an empty challenger table.</summary>
		public void PostDeserializeFixup()
		{
			if (Challengers == null)
			{
				return;
			}
			foreach (var key in Challengers.Where(pair => pair.Value == null || pair.Value.Other == null).Select(pair => pair.Key).ToList())
			{
				Challengers.Remove(key);
			}
			if (Challengers.Count == 0)
			{
				Challengers = null;
			}
		}
	}
}
