using System;

namespace BrisaTec.Ccg
{
	/// <summary>Clears the saved games of a match type (all of them for MatchType.None).</summary>
	[Serializable]
	public class ResetSaveStateMessage : NetMessage
	{
		public MatchType MatchType;

		public ResetSaveStateMessage()
		{
			EMessage = EMessage.ResetSaveState;
		}

		public ResetSaveStateMessage(ulong id, MatchType matchType) : this()
		{
			Token = id;
			MatchType = matchType;
		}
	}
}
