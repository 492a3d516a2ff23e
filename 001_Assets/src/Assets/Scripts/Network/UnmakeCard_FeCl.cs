using System;

namespace BrisaTec.Ccg
{
	/// <summary>A card unmade: how many of it the player has left (negative when unknown).</summary>
	[Serializable]
	public class UnmakeCard_FeCl : NetMessage
	{
		public GUID CardGuid;
		public int Count;

		public UnmakeCard_FeCl()
		{
			EMessage = EMessage.UnmakeCard;
		}
	}
}
