/*
 * Tests the AIs in two ways: on a bare SGame, where setUpGame builds and begins a game and play
 * asks the acting seat's AI for one action per step, then checks and applies it; and on the board,
 * where startTutorial loads a tutorial lesson through the tutorial menu and aiTurn reads the AI's
 * moves of one turn back from the board's history. Each aiTurn call moves the game on by one AI
 * turn, so a test's successive calls read successive turns. The story-mission test builds its
 * setup through MissionController and checks which seats AI.Create gives an AI.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A game against the AI and the tutorials' scripted AIs: the AIs that the players' setups name,
// made by AI.Create, play whole games through GameSimulator.
public class AiTests
{
	/// <summary>
	/// Each seat's deck takes four copies of each of these eight cards, so every deck holds 32
	/// cards.
	/// </summary>
	static readonly int[] deckGuids = { 1001, 1002, 1003, 1004, 1005, 2001, 3001, 4001 };

	[Fact]
	public void GameBetweenTwoDefaultAIsPlaysToAWinnerWithEveryActionValid()
	{
		// Both seats play to the end, since play stops only at game over or after 3000 steps. The
		// Superset check then requires that all four action types were played at some point.
		var sgame = setUpGame( 5, AIType.Default, AIType.Default );
		var played = play( sgame, sgame.players.Select( p => AI.Create( sgame, p.Index ) ).ToArray() );
		Assert.True( sgame.IsGameOver );
		// Exactly one seat may be the winner.
		Assert.Single( sgame.players, p => p.IsWinner );
		Assert.Superset( new HashSet<GameAction.Type> { GameAction.Type.Burn, GameAction.Type.Summon, GameAction.Type.Attack, GameAction.Type.EndTurn }, played );
	}

	[Fact]
	public void DefaultAIEndsItsTurnWhenNothingIsLeftToDo()
	{
		var sgame = setUpGame( 5, AIType.Default, AIType.Default );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		// Only the hand's first card is kept, so a count of 5 becomes 1.
		me.hand.RemoveRange( 1, me.hand.Count - 1 ); // one card in hand: once it is burnt, there is nothing to cast
		var ai = AI.Create( sgame, me.Index );
		// Every seat gets the same AI object. This works because the whilst condition stops play
		// once turn 0 is over, so only the current seat ever acts.
		var firstTurn = play( sgame, sgame.players.Select( p => ai ).ToArray(), () => sgame.turn == 0 );
		Assert.Equal( new HashSet<GameAction.Type> { GameAction.Type.Burn, GameAction.Type.EndTurn }, firstTurn );
	}

	[Fact]
	public void Tutorial01AIBurnsAndSummonsIntoTheFirstLaneOnItsFirstTurnThenLosesToTheDefaultAI()
	{
		var sgame = setUpGame( 3, AIType.Tutorial01, AIType.Default );
		var ais = sgame.players.Select( p => AI.Create( sgame, p.Index ) ).ToArray();
		Assert.IsType<AITutorial01>( ais[0] );
		var tutor = sgame.players[0];
		// Seat 0 acts first, so the first turn played is the tutorial AI's.
		Assert.Equal( 0, sgame.CurrentPlayerIdx );

		var firstTurn = play( sgame, ais, () => sgame.turn == 0 );
		Assert.Equal( new HashSet<GameAction.Type> { GameAction.Type.Burn, GameAction.Type.Summon, GameAction.Type.EndTurn }, firstTurn );
		Assert.NotNull( tutor.Team.GetCreatureFromLane( 0 ) );

		// Play continues from the end of turn 0 with the same AI instances until the game is over.
		play( sgame, ais );
		Assert.True( sgame.IsGameOver );
		Assert.True( sgame.players[1].IsWinner );
	}

	[Fact]
	public void StoryMissionsMobOpponentGetsTheAIItsMobDataNames()
	{
		var mission = MTSingleton<WorldDatabase>.Instance.GetMission( new GUID( 913967330543814102 ) );
		// The setup uses seed 1 and player DBID 1 at Normal difficulty; seat 1 is the mission's
		// mob.
		var setup = MissionController.BuildGameSetup( new Rng( 1 ), new GameSettings(), DBID.Generate( DBID.Class.Player, 1 ), 1, GameDifficulty.Normal, mission, "English_US" );
		var mob = setup.players[1];
		Assert.True( mob.isAi );
		Assert.Equal( MTSingleton<WorldDatabase>.Instance.GetMob( mission.Mob ).aiType, mob.AIData.aiType );
		var sgame = new SGame( setup, true );
		GameSimulator.SetupGame( sgame, setup.players[0].controller, true );
		// AI.Create gives the mob's seat a default AI and returns null for the player's seat 0.
		Assert.IsType<SAIDefault>( AI.Create( sgame, 1 ) );
		Assert.Null( AI.Create( sgame, 0 ) );
	}

	const string pup = "501535519090742263", hellion = "822085162858791767", ignition = "343709281869802715", stoneMother = "807180978756029077", frekiScout = "551509847956179085";

	[Fact]
	public void StoryTutorial01AIBurnsItsFirstCardThenSummonsAcrossThePlayersCreature()
	{
		var board = startTutorial( 1 );
		Assert.Equal( new[] { "Burn 1001", "EndTurn" }, aiTurn( board ) );
		Assert.Equal( new[] { "Burn 1001", "Summon " + hellion + " lane 0", "EndTurn" }, aiTurn( board ) );
	}

	[Fact]
	public void StoryTutorial02AISummonsItsPupIntoTheMiddleLaneThenAttacksAndCastsIgnitionAtThePlayer()
	{
		var board = startTutorial( 2 );
		Assert.Equal( new[] { "Burn " + hellion, "Summon " + pup + " lane 3", "EndTurn" }, aiTurn( board ) );
		Assert.Equal( new[] { "Burn " + hellion, "Attack " + pup + " Player", "CastSpell " + ignition + " Player", "EndTurn" }, aiTurn( board ) );
	}

	[Fact]
	public void StoryTutorial03AIOnlyBurnsForTwoTurnsThenSummonsStoneMotherAcrossThePlayersCreature()
	{
		var board = startTutorial( 3 );
		Assert.Equal( new[] { "Burn 1001", "EndTurn" }, aiTurn( board ) );
		Assert.Equal( new[] { "Burn 1001", "EndTurn" }, aiTurn( board ) );
		Assert.Equal( new[] { "Burn 1001", "Summon " + stoneMother + " lane 0", "EndTurn" }, aiTurn( board ) );
	}

	[Fact]
	public void StoryTutorial04AIBurnsAnotherCardAndSummonsFrekiScoutIntoTheMiddleLane()
	{
		var board = startTutorial( 4 );
		Assert.Equal( new[] { "Burn 1001", "Summon " + frekiScout + " lane 3", "EndTurn" }, aiTurn( board ) );
	}

	// a player at tutorial level lesson-1 presses the tutorial menu's Play: the lesson's game loads in the combat scene
	// and begins (the start builds both scenes' roots)
	static GameController startTutorial( int lesson )
	{
		// Engine state and data are reset before the client starts, because both are static and
		// shared across the sequential tests.
		EngineLoop.Reset();
		TestHost.FreshData( "Tutorial" );
		var client = TestHost.StartStandAloneClient();
		// The lesson is 1-based while the level is 0-based, so lesson 1 becomes level 0.
		TutorialMenuController.SetTutorialLevel( (TutorialLevel)( lesson - 1 ) );
		GameController board = null;
		// The handler keeps the board it already has unless the scene just loaded is "combat".
		UnityAction<Scene, LoadSceneMode> onLoaded = ( scene, mode ) => board = scene.name == "combat" ? GameController.Instance : board;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			TutorialMenuController.LoadSceneAsync();
			// One frame passes so that the menu scene's objects exist before its button is looked
			// up.
			EngineLoop.Step( 1f / 60f );
			Object.FindObjectOfType<TutorialMenuController>().GetComponentInChildren<Button>().onClick.Invoke();
			// It waits up to 600 frames (ten seconds at 60 per second) until the game is in its
			// play phase.
			BoardTests.Step( 600, () => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play );
		}
		finally
		{
			// Unsubscribing in finally removes the handler even when the wait or the click throws.
			SceneManager.sceneLoaded -= onLoaded;
		}
		Assert.Equal( MatchType.Story, board.SynchedSGame.GameSetup.MatchType );
		return board;
	}

	// the local player ends its turn, then the AI plays its next turn on the board: its moves, each as
	// "<action> [<card>] [<target>]"
	static string[] aiTurn( GameController board )
	{
		Player local = GameController.GetPlayer( 0 );
		// If it is the local player's turn, the test ends it first; if not, the AI is already
		// acting.
		if ( board.SynchedSGame.CurrentPlayerIdx == 0 )
		{
			Assert.Null( GamePerformer.Instance.Perform( local, GameAction.BuildEndTurn( local, EndTurnStage.Ready ) ) );
			BoardTests.Step( 600, () => board.SynchedSGame.CurrentPlayerIdx == 1 );
		}
		// The turn and history count are taken before the AI acts, so every history node from this
		// count onward belongs to the AI's turn.
		int turn = board.SynchedSGame.turn, from = board.History.Count;
		// The turn number rises only once the AI ends its turn.
		BoardTests.Step( 600, () => board.SynchedSGame.turn > turn );
		return board.History.history.Skip( from ).Select( node =>
		{
			// The actor is looked up in the game stored with that history node.
			var actor = node.SGame.GetEntity( node.Action.actor.iid );
			var target = node.Action.Target;
			// Null parts are dropped. An end turn whose actor has no card and which has no target
			// gives just "EndTurn"; a summon into lane 3 gives "Summon <card guid> lane 3".
			return string.Join( " ", new[] { node.Action.type.ToString(), actor != null && actor.HasCard ? actor.CardGuid.ToString() : null,
				target.type == ActionTarget.Type.Lane ? "lane " + target.index : node.Action.TargetCount > 0 ? target.type.ToString() : null }.Where( part => part != null ) );
		} ).ToArray();
	}

	// each deck is ordered as a tutorial's: two whelps first, one to burn for blood and one to summon
	static SGame setUpGame( ulong seed, params AIType[] aiTypes )
	{
		var setup = new GameSetup( DBID.Generate( DBID.Class.Other ), seed, MatchType.Versus, GameMode.FreeForAll );
		for ( int i = 0; i < aiTypes.Length; i++ )
		{
			var deck = new CardList();
			foreach ( var guid in deckGuids )
			{
				deck.AddCard( new GUID( (ulong)guid ), 4 );
			}
			// Seats get ids numbered from 1 (seat i gets id i+1), and each seat controls itself.
			var id = DBID.Generate( DBID.Class.Player, i + 1 );
			setup.players.Add( new PlayerSetup { id = id, controller = id, name = "AI" + i, deck = deck, health = 20, isAi = true, AIData = new AIData { aiType = aiTypes[i] }, deckOrdered = new List<GUID> { new GUID( 1001 ), new GUID( 1001 ) } } );
		}
		var sgame = new SGame( setup, true );
		GameSimulator.SetupGame( sgame, setup.players[0].controller, true );
		GameSimulator.BeginGame( sgame );
		return sgame;
	}

	// the acting player's AI decides each action, which must pass GameSimulator.ValidateAction and leave the game as the check did
	static HashSet<GameAction.Type> play( SGame sgame, SAIBase[] ais, System.Func<bool> whilst = null )
	{
		var played = new HashSet<GameAction.Type>();
		// The 3000-step cap bounds a game that never ends. The whilst condition is checked before
		// each step.
		for ( int step = 0; step < 3000 && !sgame.IsGameOver && ( whilst == null || whilst() ); step++ )
		{
			int idx = sgame.CurrentPlayerIdx;
			var ai = ais[idx];
			ai.Clear();
			ai.Think( 1000, 0, CancellationToken.None );
			Assert.Null( ai.ThinkError );
			Assert.True( ai.HasBestAction );
			// A null result means the action is valid. The checksum from validation must then
			// equal the applied game's Checksum(0), so validating and applying must agree.
			Assert.Null( GameSimulator.ValidateAction( sgame, idx, ai.BestAction, out _, out uint validatedChecksum ) );
			Assert.Null( GameSimulator.ApplyAction( sgame, idx, ai.BestAction, false ) );
			Assert.Equal( validatedChecksum, sgame.Checksum( 0 ) );
			// Being a set, this records which action types occurred, not how many times each did.
			played.Add( ai.BestAction.type );
		}
		return played;
	}

	// the lesson's game script (TutorialScript, named by Tutorial01.json) runs on the board: a summon plays the lesson's story sequence
	[Fact]
	public void StoryTutorial01ScriptPlaysTheLessonsSequenceOnTheBoardWhenACreatureIsSummonedWithoutAFault()
	{
		// Faults gathers the errors and exceptions logged while the body runs, so an empty result
		// means none were logged.
		Assert.Empty( TestHost.Faults( () =>
		{
			var board = startTutorial( 1 );
			// The AI's first turn only burns (as the StoryTutorial01 test shows), so no script has
			// been triggered yet.
			aiTurn( board );
			Assert.NotEqual( StoryTriggerEvent.Script0, board.StoryController.TriggerEvent );
			aiTurn( board ); // the AI summons its hellion
			// The test waits for the trigger, because it is set only after the board has played
			// out the summon.
			BoardTests.Step( 600, () => board.StoryController.TriggerEvent == StoryTriggerEvent.Script0 );
			Assert.Equal( StoryTriggerEvent.Script0, board.StoryController.TriggerEvent );
			Assert.Equal( new GUID( 42001 ), board.StoryController.MissionGuid );
		} ) );
	}
}
