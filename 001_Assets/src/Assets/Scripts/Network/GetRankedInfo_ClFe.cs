using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the ranked season (no league) or a league, sending the sequence numbers of the copies the client has so that the server sends only what changed.</summary>
	[Serializable]
	public class GetRankedInfo_ClFe : NetMessage
	{
		public uint SeasonSequenceId;
		public uint LeagueSequenceId;
		public RankTier Tier;
		public DBID LeagueId;

		public GetRankedInfo_ClFe()
		{
			EMessage = EMessage.GetRanked;
		}

		public GetRankedInfo_ClFe(ulong token, uint seasonSequenceId, DBID leagueId) : this()
		{
			Token = token;
			SeasonSequenceId = seasonSequenceId;
			LeagueId = leagueId;
		}

		public GetRankedInfo_ClFe(ulong token, uint seasonSequenceId, uint leagueSequenceId, RankTier tier, DBID leagueId) : this()
		{
			Token = token;
			SeasonSequenceId = seasonSequenceId;
			LeagueSequenceId = leagueSequenceId;
			Tier = tier;
			LeagueId = leagueId;
		}
	}
}
