using System;

namespace BrisaTec.Ccg
{
	/// <summary>A stage (bout) of a Gauntlet level: the chance, in percent, that winning it earns an emblem.</summary>
	[Serializable]
	public class GauntletData
	{
		public int Level;
		public int Stage;
		public int EmblemChance;
	}
}
