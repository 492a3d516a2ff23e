using System;

namespace BrisaTec.Ccg
{
	/// <summary>An action of the player on another player (follow, block, favorite, challenge, ...), with the other's name and picture.</summary>
	[Serializable]
	public class SocialAction_ClFe : NetMessage
	{
		public SocialAction Action;
		public string Name;
		public DBID AccountId;
		public GUID Pic;
		public DateTime Time;
		/// <summary>The match group of the challenge that a cancel is about.</summary>
		public DBID MatchGroupId;

		public SocialAction_ClFe()
		{
			EMessage = EMessage.SocialAction;
		}

		public SocialAction_ClFe(ulong token, SocialAction action, string name, DBID accountId, GUID pic, DateTime time, DBID matchGroupId) : this()
		{
			Token = token;
			Action = action;
			Name = name;
			AccountId = accountId;
			Pic = pic;
			Time = time;
			MatchGroupId = matchGroupId;
		}
	}
}
