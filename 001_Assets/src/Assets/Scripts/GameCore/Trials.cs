using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A run of Trials: a set number of bouts played one after the other.</summary>
	[Serializable]
	public class Trials : BaseGameMode
	{
		/// <summary>The bout being played, from 0.</summary>
		public int Stage;
		public int StageCount;

		public bool HasNextBout
		{
			get { return Stage < StageCount; }
		}

		public bool IsFinalBout
		{
			get { return Stage == StageCount - 1; }
		}

		public static Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult)
		{
			return GetStandardRewards(rng, gameSetup, serverSettings, playerData, gameResult, "Trials", 1f, true, true, true, true, false, true, true);
		}
	}
}
