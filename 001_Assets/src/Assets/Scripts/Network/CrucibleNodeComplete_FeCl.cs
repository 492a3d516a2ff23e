using System;

namespace BrisaTec.Ccg
{
	/// <summary>A node of the player's Crucible run is complete.</summary>
	[Serializable]
	public class CrucibleNodeComplete_FeCl : NetMessage
	{
		public int NodeId;

		public CrucibleNodeComplete_FeCl() : base(EMessage.CrucibleNodeComplete)
		{
		}
	}
}
