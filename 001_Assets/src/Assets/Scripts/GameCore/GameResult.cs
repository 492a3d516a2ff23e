using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// How a game ended: its id, kind and length in turns, and the result of each player.
	/// </summary>
	[Serializable]
	public class GameResult
	{
		public DBID GameId;
		public MatchType MatchType;
		public int Turns;
		public List<GameResultPlayer> Players = new List<GameResultPlayer>();

		GameResult()
		{
		}

		public GameResult( DBID gameId, MatchType matchType, int turns )
		{
			GameId = gameId;
			MatchType = matchType;
			Turns = turns;
		}

		public void Add( GameResultPlayer player )
		{
			Players.Add( player );
		}

		public GameResultPlayer GetPlayerResult( DBID accountId )
		{
			return Players.Find( player => player.AccountId == accountId );
		}

		public bool IsWinner( DBID accountId )
		{
			var player = GetPlayerResult( accountId );
			return player != null && player.IsWinner;
		}
	}
}
