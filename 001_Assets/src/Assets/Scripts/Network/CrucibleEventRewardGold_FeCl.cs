using System;

namespace BrisaTec.Ccg
{
	/// <summary>A Crucible event gave the player gold.</summary>
	[Serializable]
	public class CrucibleEventRewardGold_FeCl : NetMessage
	{
		public int Amount;

		public CrucibleEventRewardGold_FeCl() : base(EMessage.CrucibleEventRewardGold)
		{
		}
	}
}
