using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.Ccg
{
	/// <summary>The player's social state sent by the server: the challenge the player sent, and the challengers by account.</summary>
	[Serializable]
	public class Social
	{
		public Challenge CurrentChallenge;
		public Dictionary<DBID, Challenger> Challengers;
		/// <summary>The accounts that the player blocks.</summary>
		public List<DBID> Blocked;

		public bool IsBlocking(DBID accountId)
		{
			return Blocked != null && Blocked.Contains(accountId);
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
