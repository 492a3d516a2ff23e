using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using Xunit;

// A game against the AI (job 3, area ai): the AIs that the players' setups name play whole games through GameSimulator.
public class AiTests
{
	[Fact]
	public void GameBetweenTwoDefaultAIsPlaysToAWinnerWithEveryActionValid()
	{
		var setup = new GameSetup( DBID.Generate( DBID.Class.Other ), 5, MatchType.Versus, GameMode.FreeForAll );
		for ( int i = 0; i < 2; i++ )
		{
			var deck = new CardList();
			foreach ( var guid in new[] { 1001, 1002, 1003, 1004, 1005, 2001, 3001, 4001 } )
			{
				deck.AddCard( new GUID( (ulong)guid ), 4 );
			}
			var id = DBID.Generate( DBID.Class.Player, i + 1 );
			setup.players.Add( new PlayerSetup { id = id, controller = id, name = "AI" + i, deck = deck, health = 20, isAi = true, AIData = new AIData { aiType = AIType.Default } } );
		}
		var sgame = new SGame( setup, true );
		GameSimulator.SetupGame( sgame, setup.players[0].controller, true );
		GameSimulator.BeginGame( sgame );
		var ais = sgame.players.Select( p => AI.Create( sgame, p.Index ) ).ToArray();

		var played = new System.Collections.Generic.HashSet<GameAction.Type>();
		for ( int step = 0; step < 3000 && !sgame.IsGameOver; step++ )
		{
			int idx = sgame.CurrentPlayerIdx;
			var ai = ais[idx];
			ai.Clear();
			ai.Think( 1000, 0, CancellationToken.None );
			Assert.Null( ai.ThinkError );
			Assert.True( ai.HasBestAction );
			Assert.Null( GameSimulator.ValidateAction( sgame, idx, ai.BestAction, out _, out uint validatedChecksum ) );
			Assert.Null( GameSimulator.ApplyAction( sgame, idx, ai.BestAction, false ) );
			Assert.Equal( validatedChecksum, sgame.Checksum( 0 ) );
			played.Add( ai.BestAction.type );
		}
		Assert.True( sgame.IsGameOver );
		Assert.Single( sgame.players, p => p.IsWinner );
		Assert.Superset( new[] { GameAction.Type.Burn, GameAction.Type.Summon, GameAction.Type.Attack, GameAction.Type.EndTurn }.ToHashSet(), played );
	}
}
