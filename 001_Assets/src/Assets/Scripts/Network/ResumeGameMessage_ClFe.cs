using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks to resume the player's game in progress of a match type.</summary>
	[Serializable]
	public class ResumeGameMessage_ClFe : NetMessage
	{
		public MatchType MatchType;

		public ResumeGameMessage_ClFe()
		{
			EMessage = EMessage.ResumeGame;
		}

		public ResumeGameMessage_ClFe(ulong token, MatchType matchType) : this()
		{
			Token = token;
			MatchType = matchType;
		}
	}
}
