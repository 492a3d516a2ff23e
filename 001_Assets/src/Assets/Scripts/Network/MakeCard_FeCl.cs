using System;

namespace BrisaTec.Ccg
{
	/// <summary>A card made: how many of it the player has, and the wild card used with how many remain.</summary>
	[Serializable]
	public class MakeCard_FeCl : NetMessage
	{
		public GUID CardGuid;
		public int Count;
		public GUID WildGuid;
		public uint Remaining;

		public MakeCard_FeCl()
		{
			EMessage = EMessage.MakeCard;
		}
	}
}
