using System;

namespace BrisaTec.Ccg
{
	/// <summary>A Gauntlet level (from 1): the lives a run of it starts with.</summary>
	[Serializable]
	public class GauntletLevelData
	{
		public int Level;
		public int Lives;
	}
}
