using System;

namespace BrisaTec.Ccg
{
	/// <summary>Ranked data as JSON: the season (no league) or a league.</summary>
	[Serializable]
	public class GetRankedInfo_FeCl : NetMessage
	{
		public DBID LeagueId;
		public uint SequenceId;
		public string Data;

		public GetRankedInfo_FeCl()
		{
			EMessage = EMessage.GetRanked;
		}
	}
}
