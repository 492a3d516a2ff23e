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

		/// <summary>The result of the game as it ended: each seat's player, as its setup names it, and whether it won or lost.</summary>
		public static GameResult Build( SGame game )
		{
			GameResult gameResult = new GameResult( game.GameId, game.MatchType, game.turn );
			for ( int i = 0; i < game.players.Count; i++ )
			{
				PlayerSetup playerSetup = game.GameSetup.players[i];
				SPlayer player = game.players[i];
				GameResultPlayer resultPlayer = new GameResultPlayer( playerSetup.id, playerSetup.flags,
					playerSetup.MatchType, playerSetup.name, playerSetup.portrait, playerSetup.mobGuid,
					playerSetup.deckId, playerSetup.RP, playerSetup.Level,
					player.IsWinner, player.IsLoser, false, null );
				gameResult.Add( resultPlayer );
			}
			return gameResult;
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
