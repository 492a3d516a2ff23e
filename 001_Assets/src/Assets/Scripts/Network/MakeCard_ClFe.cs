using System;

namespace BrisaTec.Ccg
{
	/// <summary>Makes a card with essence, or with a wild card.</summary>
	[Serializable]
	public class MakeCard_ClFe : NetMessage
	{
		public GUID CardGuid;
		public bool UseWild;

		public MakeCard_ClFe()
		{
			EMessage = EMessage.MakeCard;
		}

		public MakeCard_ClFe(ulong token, GUID cardGuid, bool useWild) : this()
		{
			Token = token;
			CardGuid = cardGuid;
			UseWild = useWild;
		}
	}
}
