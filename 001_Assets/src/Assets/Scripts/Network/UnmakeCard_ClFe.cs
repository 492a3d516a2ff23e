/*
 * Asks to unmake one card, named by GUID, under a token that pairs the UnmakeCard answer with its
 * callback.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Unmakes a card for essence.</summary>
	[Serializable]
	public class UnmakeCard_ClFe : NetMessage
	{
		public GUID CardGuid;

		public UnmakeCard_ClFe()
		{
			EMessage = EMessage.UnmakeCard;
		}

		public UnmakeCard_ClFe(ulong token, GUID cardGuid) : this()
		{
			Token = token;
			CardGuid = cardGuid;
		}
	}
}
