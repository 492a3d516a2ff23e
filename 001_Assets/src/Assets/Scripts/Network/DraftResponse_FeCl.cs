using System;

namespace BrisaTec.Ccg
{
	/// <summary>The draft after a pick.</summary>
	[Serializable]
	public class DraftResponse_FeCl : NetMessage
	{
		public DraftResponse Response;

		public DraftResponse_FeCl()
		{
			EMessage = EMessage.DraftPick;
		}
	}
}
