using System;

namespace BrisaTec.Ccg
{
	/// <summary>A step of the maat track (game data): its index, the maat it takes and its rewards.</summary>
	[Serializable]
	public class PlayerMaatData
	{
		public int Index;
		public int Maat;
		public Rewards Rewards;
	}
}
