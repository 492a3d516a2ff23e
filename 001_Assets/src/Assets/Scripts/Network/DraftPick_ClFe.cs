using System;

namespace BrisaTec.Ccg
{
	/// <summary>The card picked in a round of a draft.</summary>
	[Serializable]
	public class DraftPick_ClFe : NetMessage
	{
		public int Round;
		public GUID CardGuid;
		public int Index;

		public DraftPick_ClFe()
		{
			EMessage = EMessage.DraftPick;
		}

		public DraftPick_ClFe(ulong token, int round, GUID cardGuid, int index) : this()
		{
			Token = token;
			Round = round;
			CardGuid = cardGuid;
			Index = index;
		}
	}
}
