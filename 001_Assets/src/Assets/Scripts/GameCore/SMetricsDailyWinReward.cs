using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Metrics record: a player won a daily win reward (the how-many-th today, and the game that earned it).</summary>
	[Serializable]
	public class SMetricsDailyWinReward
	{
		public DBID AccountId;
		public int DailyWins;
		public string Source;

		public SMetricsDailyWinReward(DBID accountId, int dailyWins, string source)
		{
			AccountId = accountId;
			DailyWins = dailyWins;
			Source = source;
		}
	}
}
