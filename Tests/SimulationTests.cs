/*
 * Plays two-player games through GameSimulator from decks built out of chosen card GUIDs, and
 * checks the card database, the rules and each card effect by what they do to the game state. Each
 * test builds a game with setUpGame, then drives it one action at a time. act requires both
 * validation and application to return null. refused requires a non-null validation that leaves
 * the checksum unchanged. Whole games go through play, where nextAction picks summon, burn, attack
 * or end turn until the game ends or the step budget runs out. Checksum(0) is the shared measure:
 * two games, or one game before and after validation, count as equal when their checksums match.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using Xunit;

// The simulation: the card set it plays with, read the way the game reads it, and whole games played through GameSimulator.
public class SimulationTests
{
	[Fact]
	public void CardSetLoadsFromResourcesWithEveryKindOfCardThatIsPlayed()
	{
		// The database is reached through a shared instance; the final assertion checks that
		// reading Instance again returns the same object.
		var db = CardDatabase.Instance;

		// Collects the type of every loaded card, so each played kind only needs to appear at
		// least once.
		var types = db.byguid.Values.Select(c => c.type).ToList();
		foreach (var type in new[] { CardType.Creature, CardType.Spell, CardType.Artifact, CardType.LaneEnchantment, CardType.Path, CardType.Power })
		{
			Assert.Contains(type, types);
		}
		// GUID 1001 is the card the other tests summon as the Ember Whelp. Its burn colour is red,
		// and GetCost, indexed by the red mana's integer value, gives 1. The token GUID it names
		// must resolve to a Token-type card.
		var whelp = db.GetCardData(new GUID(1001), "test");
		Assert.Equal(CardType.Creature, whelp.type);
		Assert.Equal(ManaType.Red, whelp.burn);
		Assert.Equal(1, whelp.GetCost((int)ManaType.Red));
		Assert.Equal(CardType.Token, db.GetCardData(whelp.token, "test").type);
		Assert.Same(db, CardDatabase.Instance);
	}

	[Fact]
	public void UnknownCardGuidIsNotFound()
	{
		// An unknown GUID yields null without throwing, so callers have to check the result.
		Assert.Null(CardDatabase.Instance.GetCardData(new GUID(424242), "test"));
	}

	[Fact]
	public void GamePlaysFromTwoDecksThroughBurnsSummonsAndAttacksToAWinner()
	{
		// Seed 7 with the default eight-card deck. The greedy nextAction policy gets up to 3000
		// actions to finish the game.
		var sgame = setUpGame( 7 );
		play( sgame, 3000 );
		Assert.True( sgame.IsGameOver );
		// Exactly one player wins and exactly one player is dead, so the game ended on health
		// rather than a draw.
		Assert.Single( sgame.players, p => p.IsWinner );
		Assert.Single( sgame.players, p => !p.IsAlive );
		Assert.All( sgame.players, p => Assert.NotEmpty( p.graveyard.Cards ) ); // creatures killed in combat
	}

	[Fact]
	public void GameSavedMidGameLoadsWithTheSameChecksumAndPlaysOnToTheSameEnd()
	{
		// Seed 11, stopped after 25 actions so the save happens mid-game.
		var sgame = setUpGame( 11 );
		play( sgame, 25 );
		// Written with enum names as text, a version stamp and persistence flags, and without
		// masking. Parsing below with PerformVersioning reads that stamp back.
		string json = Json.Write( sgame, Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence );
		Assert.True( Json.Parse( json, out SGame loaded, Json.OptionFlags.PerformVersioning ) );
		loaded.IsSimulation = true; // as GameController sets it before the setup of a resumed game (no board here)
		// A loaded game goes through SetupGame like a new one, but is then resumed instead of
		// begun, because its turns are already under way.
		GameSimulator.SetupGame( loaded, loaded.GameSetup.players[0].controller, true );
		GameSimulator.ResumeGame( loaded );
		// Equal checksums straight after the reload show that the saved state came back whole.
		Assert.Equal( sgame.Checksum( 0 ), loaded.Checksum( 0 ) );

		// Both games are driven by the same deterministic nextAction. If the end checksums and the
		// winner match, the simulation played on from the saved state exactly as the uninterrupted
		// game did.
		play( sgame, 3000 );
		play( loaded, 3000 );
		Assert.True( loaded.IsGameOver );
		Assert.Equal( sgame.Checksum( 0 ), loaded.Checksum( 0 ) );
		Assert.Equal( sgame.players.FindIndex( p => p.IsWinner ), loaded.players.FindIndex( p => p.IsWinner ) );
	}

	[Fact]
	public void IllegalActionsAreRefusedAndLeaveTheGameUnchanged()
	{
		// Every card in each deck is 2001 (32 copies, since 32 / 1 = 32), so the first hand card
		// is always that spell.
		var sgame = setUpGame( 3, 2001 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		// refused takes an explicit player index, so an action can also be validated for the
		// player whose turn it is not.
		refused( sgame, me.Index, GameAction.BuildCastSpell( me.hand.First(), foe.BuildActionTarget() ) ); // no mana yet
		refused( sgame, foe.Index, GameAction.BuildBurn( foe.hand.First() ) ); // not its turn
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		// After one accepted burn, a second burn in the same turn must be refused.
		refused( sgame, me.Index, GameAction.BuildBurn( me.hand.First() ) ); // one burn a turn
	}

	[Fact]
	public void BurningACardGivesAGemAndManaOfItsColourAndShufflesItBackBurnt()
	{
		var sgame = setUpGame( 3, 2001 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		// Counts taken before the burn, to measure its effect.
		int handCount = me.hand.Count, libraryCount = me.library.Count;
		var burnt = me.hand.First();
		act( sgame, GameAction.BuildBurn( burnt ) );
		Assert.Equal( handCount - 1, me.hand.Count );
		Assert.Equal( libraryCount + 1, me.library.Count ); // shuffled back in, burnt: it can't be burnt again
		// The burnt card is found in the library by its instance id. If it were missing, FindIndex
		// would return -1 and the indexing would throw, so this line also checks that it is there.
		Assert.Equal( BurnState.Burned, me.library[me.library.FindIndex( card => card.iid == burnt.Iid )].BurnState );
		// The burn raises red max mana to 1 and current mana to 1, and uses up the turn's burn.
		Assert.Equal( 1, me.GetMaxMana( ManaType.Red ) );
		Assert.Equal( 1, me.TotalMana );
		Assert.False( me.IsBurnActionAvailable );
	}

	[Fact]
	public void CastingSpendsTheColourCostFromThatColoursManaAndTheRestFromAnotherColour()
	{
		// Three GUIDs share the 32 slots by integer division: 32 / 3 = 10 copies each, so each
		// deck holds 30 cards.
		var sgame = setUpGame( 3, 1001, 1002, 822085162858791767 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		foreach ( int gem in new[] { 1001, 1002 } ) // a red gem, then (next turn) a yellow one
		{
			act( sgame, GameAction.BuildBurn( me.hand.First( c => c.CardData.guid == new GUID( (ulong)gem ) ) ) );
			// The inner loop runs only after the red burn: two hard end turns pass my turn and the
			// foe's, and play comes back to me. After the yellow burn it does not run, so the
			// summon happens in that same turn.
			for ( int i = 0; gem == 1001 && i < 2; i++ )
			{
				// Ends the turn of whoever is current, without tracking which player that is.
				act( sgame, GameAction.BuildEndTurn( sgame.GetPlayer( sgame.CurrentPlayerIdx ), EndTurnStage.Hard ) );
			}
		}
		act( sgame, GameAction.BuildSummon( me.hand.First( c => c.CardData.guid == new GUID( 822085162858791767 ) ), me.TeamIndex, 0 ) ); // Hellion: 2, of them 1 red
		// The red part of the cost is paid from red mana and the other point from yellow, so both
		// pools end at 0. Red max mana stays 1: spending lowers current mana, not the maximum.
		Assert.Equal( 0, me.GetMana( ManaType.Red ) );
		Assert.Equal( 0, me.GetMana( ManaType.Yellow ) );
		Assert.Equal( 0, me.TotalMana );
		Assert.Equal( 1, me.GetMaxMana( ManaType.Red ) );
	}

	[Fact]
	public void CastSpellResolvesItsAbilityFromTheAbilityDatabase()
	{
		var sgame = setUpGame( 3, 2001 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		var bolt = me.hand.First();
		act( sgame, GameAction.BuildCastSpell( bolt, foe.BuildActionTarget() ) );
		// Every player starts with 20 health, set in setUpGame.
		Assert.Equal( 20 - 3, foe.CurHealth ); // Fire Bolt: Harm 3
		Assert.DoesNotContain( bolt, me.hand );
		Assert.Contains( bolt, me.graveyard.Cards );
	}

	[Fact]
	public void RecallReturnsTheTargetCreatureToItsOwnersHand()
	{
		var sgame = setUpGame( 3, 1001, 2003 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		act( sgame, GameAction.BuildBurn( me.hand.First( c => c.CardData.guid == new GUID( 2003 ) ) ) );
		act( sgame, GameAction.BuildEndTurn( me, EndTurnStage.Hard ) );
		act( sgame, GameAction.BuildBurn( foe.hand.First( c => c.CardData.guid == new GUID( 1001 ) ) ) );
		act( sgame, GameAction.BuildSummon( foe.hand.First( c => c.CardData.guid == new GUID( 1001 ) ), foe.TeamIndex, 0 ) );
		act( sgame, GameAction.BuildEndTurn( foe, EndTurnStage.Hard ) );
		// A second burn, in my second turn, adds a second mana before the recall is cast.
		act( sgame, GameAction.BuildBurn( me.hand.First( c => c.CardData.guid == new GUID( 2003 ) ) ) );
		var whelp = foe.Team.GetCreatureFromLane( 0 );
		int foeHand = foe.hand.Count;
		act( sgame, GameAction.BuildCastSpell( me.hand.First( c => c.CardData.guid == new GUID( 2003 ) ), whelp.BuildActionTarget() ) );
		Assert.Null( foe.Team.GetCreatureFromLane( 0 ) );
		Assert.Equal( foeHand + 1, foe.hand.Count );
		// The same card object that backed the creature in the lane is now in its owner's hand.
		Assert.Contains( whelp.SCard, foe.hand );
	}

	[Fact]
	public void CombatDamageKillsACreatureAndSendsItsCardToTheGraveyard()
	{
		var sgame = setUpGame( 3, 1001 );
		eachPlayerSummonsIntoLane0( sgame, out var me, out var foe ); // an Ember Whelp (2/1) each
		var defender = foe.Team.GetCreatureFromLane( 0 );
		var defenderCard = defender.SCard;
		// GetAttackTarget(foe, 0) is the creature across the lane. The attacker's 2 damage kills a
		// defender with 1 health, and none of it reaches the foe player, which is why foe health
		// stays 20.
		act( sgame, GameAction.BuildAttack( me.Team.GetCreatureFromLane( 0 ), SGame.GetAttackTarget( foe, 0 ) ) );
		Assert.False( defender.IsAlive );
		Assert.Null( foe.Team.GetCreatureFromLane( 0 ) );
		Assert.Contains( defenderCard, foe.graveyard.Cards );
		Assert.Equal( 20, foe.CurHealth );
	}

	[Fact]
	public void SummonTriggersTheCreaturesEnterPlayAbility()
	{
		// Every card in each deck is 1006, so whatever the scout draws keeps the hand count
		// unchanged.
		var sgame = setUpGame( 3, 1006 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		int handCount = me.hand.Count;
		act( sgame, GameAction.BuildSummon( me.hand.First(), me.TeamIndex, 0 ) );
		Assert.NotNull( me.Team.GetCreatureFromLane( 0 ) );
		Assert.Equal( handCount, me.hand.Count ); // Wayfinder Scout left the hand and drew one card (DrawCard on entering play), once
	}

	[Fact]
	public void LaneEnchantmentCastIntoALaneScorchesTheCreatureAcrossIt()
	{
		var sgame = setUpGame( 3, 1001, 4003 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		// My 4003 is burnt for mana before the foe's whelp arrives, and the turn comes back to me.
		var whelp = foeSummonsAWhelp( sgame, me, foe, 4003 );
		act( sgame, GameAction.BuildEnchantLane( me.hand.First( c => c.CardData.guid == new GUID( 4003 ) ), me.TeamIndex, 0 ) );
		var field = me.Team.GetEnchantmentFromLane( 0 );
		Assert.Equal( new GUID( 4003 ), field.CardData.guid );
		Assert.Equal( GamePhaseT.ActivateTargetedAbility, sgame.GamePhase ); // entering play asks for Scorch's target
		// The enchantment in the field is the source and the whelp is the target. The whelp has 1
		// health, so 1 harm removes it from lane 0.
		act( sgame, GameAction.BuildActivateTriggeredAbility( field.BuildActionTarget(), whelp.BuildActionTarget(), 1 ) ); // Scorch: Harm 1
		Assert.False( whelp.IsAlive );
		Assert.Null( foe.Team.GetCreatureFromLane( 0 ) );
	}

	[Fact]
	public void ArtifactCastIntoASlotActivatesItsAbilityOnceForItsAction()
	{
		// Every card in each deck is 3002. One burn pays for the artifact, which is cast into my
		// first modifier slot.
		var sgame = setUpGame( 3, 3002 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		act( sgame, GameAction.BuildCastArtifact( me.hand.First(), me.GetPlayerModifierSlot( 0 ) ) );
		var totem = me.GetPlayerModifier( 0 );
		Assert.Equal( new GUID( 3002 ), totem.CardData.guid );
		act( sgame, GameAction.BuildActivateAbility( totem, foe.BuildActionTarget() ) );
		Assert.Equal( 20 - 2, foe.CurHealth ); // Spark Totem: Zap, Harm 2, for its action
		// A second activation in the same turn is rejected (non-null validation), because the
		// ability's action is spent.
		Assert.NotNull( GameSimulator.ValidateAction( sgame, me.Index, GameAction.BuildActivateAbility( totem, foe.BuildActionTarget() ), out _, out _ ) );
	}

	[Fact]
	public void PowerFromTheDeckIsInPlayAndActivatesItsAbility()
	{
		// 16 copies each of 1001 and 6001.
		var sgame = setUpGame( 3, 1001, 6001 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		Assert.Equal( new GUID( 6001 ), me.Power.CardData.guid );
		// The 6001 copies never appear in the hand; the power is in play from the start.
		Assert.All( me.hand, c => Assert.Equal( new GUID( 1001 ), c.CardData.guid ) );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		act( sgame, GameAction.BuildActivateAbility( me.Power, foe.BuildActionTarget() ) );
		Assert.Equal( 20 - 1, foe.CurHealth ); // Kindle: Zap, Harm 1
	}

	[Fact]
	public void BrainWashingTakesControlOfTheCreatureAcrossTheLane()
	{
		var sgame = setUpGame( 3, 1001, 2004 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		var whelp = foeSummonsAWhelp( sgame, me, foe, 2004 );
		act( sgame, GameAction.BuildCastSpell( me.hand.First( c => c.CardData.guid == new GUID( 2004 ) ), whelp.BuildActionTarget() ) );
		Assert.Null( foe.Team.GetCreatureFromLane( 0 ) );
		Assert.Same( whelp, me.Team.GetCreatureFromLane( 0 ) ); // Mind Sway: BrainWashing
		// Control follows the card into my lane: the creature now reports my player index.
		Assert.Equal( me.Index, whelp.GetPlayerIdx( sgame ) );
	}

	[Fact]
	public void TransformTurnsTheTargetCreatureIntoTheNamedCard()
	{
		var sgame = setUpGame( 3, 1001, 2005 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		foeSummonsAWhelp( sgame, me, foe, 2005 );
		act( sgame, GameAction.BuildCastSpell( me.hand.First( c => c.CardData.guid == new GUID( 2005 ) ), foe.Team.GetCreatureFromLane( 0 ).BuildActionTarget() ) );
		var sentinel = foe.Team.GetCreatureFromLane( 0 ); // Petrify: the Ember Whelp becomes a Stone Sentinel (1/4)
		Assert.Equal( new GUID( 1002 ), sentinel.CardData.guid );
		Assert.Equal( 1, sentinel.Attack );
		Assert.Equal( 4, sentinel.CurHealth );
		// The transformed creature stays on the foe's side, under the foe's control.
		Assert.Equal( foe.Index, sentinel.GetPlayerIdx( sgame ) );
	}

	[Fact]
	public void PushyOniPushesTheCreatureAcrossItIntoTheTargetLane()
	{
		var sgame = setUpGame( 3, 1001, 1007 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		var whelp = foeSummonsAWhelp( sgame, me, foe, 1007 );
		act( sgame, GameAction.BuildSummon( me.hand.First( c => c.CardData.guid == new GUID( 1007 ) ), me.TeamIndex, 0 ) );
		// The oni's ability targets a lane on the foe's side, lane 1. The whelp across the oni
		// moves there.
		act( sgame, GameAction.BuildActivateAbility( me.Team.GetCreatureFromLane( 0 ), ActionTarget.BuildLane( foe.TeamIndex, 1 ) ) );
		Assert.Null( foe.Team.GetCreatureFromLane( 0 ) ); // Shoving Oni: PushyOni
		Assert.Same( whelp, foe.Team.GetCreatureFromLane( 1 ) );
	}

	[Fact]
	public void PlayCardOutOfTurnOpensAPhaseInWhichACardIsPlayed()
	{
		// 16 copies each of 1001 and 2006.
		var sgame = setUpGame( 3, 1001, 2006 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		for ( int turn = 0; turn < 3; turn++ ) // two turns of burning give the two red mana that Quick Call and the whelp cost
		{
			var splayer = sgame.GetPlayer( sgame.CurrentPlayerIdx );
			act( sgame, GameAction.BuildBurn( splayer.hand.First( c => c.CardData.guid == new GUID( 1001 ) ) ) );
			if ( turn < 2 )
			{
				act( sgame, GameAction.BuildEndTurn( splayer, EndTurnStage.Hard ) );
			}
		}
		act( sgame, GameAction.BuildCastSpell( me.hand.First( c => c.CardData.guid == new GUID( 2006 ) ), me.BuildActionTarget() ) );
		Assert.Equal( GamePhaseT.PlayCardOutOfTurn, sgame.GamePhase ); // Quick Call: PlayCardOutOfTurn
		// While the phase is PlayCardOutOfTurn, the summon is built with BuildSummonOutOfTurn.
		// Once the card is played, the phase ends.
		act( sgame, GameAction.BuildSummonOutOfTurn( me.hand.First( c => c.CardData.guid == new GUID( 1001 ) ), me.TeamIndex, 0 ) );
		Assert.NotNull( me.Team.GetCreatureFromLane( 0 ) );
		Assert.NotEqual( GamePhaseT.PlayCardOutOfTurn, sgame.GamePhase );
	}

	[Fact]
	public void EnterPlayAbilityRedirectedToTheOpposingPlayerHarmsThatPlayer()
	{
		// Every card in each deck is 1050. One burn pays for the imp.
		var sgame = setUpGame( 3, 1050 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		act( sgame, GameAction.BuildSummon( me.hand.First(), me.TeamIndex, 0 ) );
		Assert.Equal( 20 - 1, foe.CurHealth ); // Spiteful Imp: Harm 1, its effect's flags send it to the opposing player
		// The imp's own harm went to the foe, not to the imp, which is still alive.
		Assert.True( me.Team.GetCreatureFromLane( 0 ).IsAlive );
	}

	[Fact]
	public void DeckPathAndPowerConfiguredForASeatAreInPlayFromTheStart()
	{
		// Sixteen whelps plus two player modifiers: the path 5001 and the power 6001.
		var deck = new Deck { Cards = new CardList(), PlayerModifiers = new List<GUID> { new GUID( 5001 ), new GUID( 6001 ) } };
		deck.Cards.AddCard( new GUID( 1001 ), 16 );
		var setup = new GameSetup( DBID.Generate( DBID.Class.Other ), 3, MatchType.Versus, GameMode.FreeForAll );
		for ( int i = 0; i < 2; i++ )
		{
			var id = DBID.Generate( DBID.Class.Player, i + 1 );
			setup.players.Add( new PlayerSetup { id = id, controller = id, name = "P" + i, health = 20 } );
			// The same deck object is configured for both seats.
			setup.players[i].ConfigureDeck( deck );
		}
		// Setup and begin follow the same steps as setUpGame.
		var sgame = new SGame( setup, true );
		GameSimulator.SetupGame( sgame, setup.players[0].controller, true );
		GameSimulator.BeginGame( sgame );
		Assert.All( sgame.players, p => Assert.Equal( new GUID( 5001 ), p.Path.CardData.guid ) );
		Assert.All( sgame.players, p => Assert.Equal( new GUID( 6001 ), p.Power.CardData.guid ) );
	}

	[Fact]
	public void ReanimateBringsACreatureThatDiedBackIntoItsLane()
	{
		// Every card in each deck is 1091. Each side gets one 2/1 phoenix in lane 0.
		var sgame = setUpGame( 3, 1091 );
		eachPlayerSummonsIntoLane0( sgame, out var me, out var foe ); // an Ashen Phoenix (2/1, Reanimate once its card is in the graveyard) each
		var phoenix = me.Team.GetCreatureFromLane( 0 );
		var card = phoenix.SCard;
		// Each phoenix deals 2 damage to the other's 1 health, so both die in this one attack.
		act( sgame, GameAction.BuildAttack( phoenix, SGame.GetAttackTarget( foe, 0 ) ) ); // the counterattack kills it
		var back = me.Team.GetCreatureFromLane( 0 );
		Assert.False( phoenix.IsAlive );
		// The creature in the lane is a new object that holds the same card, with health back at
		// 1.
		Assert.NotSame( phoenix, back );
		Assert.Same( card, back.SCard );
		Assert.Equal( 1, back.CurHealth );
		Assert.DoesNotContain( card, me.graveyard.Cards );
		// The foe's phoenix also returns. It comes back on its owner's side and leaves the foe's
		// graveyard empty.
		var foes = foe.Team.GetCreatureFromLane( 0 ); // the foe's phoenix, killed in my turn, comes back for the foe
		Assert.Equal( foe.Index, foes.SCard.owner );
		Assert.Empty( foe.graveyard.Cards );
	}

	[Fact]
	public void APhoenixTakenByTheOpponentAndKilledStaysInItsOwnersGraveyard()
	{
		// 10 copies each of 1091, 2004 and 2001 (32 / 3 = 10).
		var sgame = setUpGame( 3, 1091, 2004, 2001 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		// Picks the first hand card with the given GUID. First throws if there is none, which ends
		// the test.
		System.Func<SPlayer, long, SCard> card = ( splayer, guid ) => splayer.hand.First( c => c.CardData.guid == new GUID( (ulong)guid ) );
		act( sgame, GameAction.BuildBurn( card( me, 2004 ) ) );
		act( sgame, GameAction.BuildSummon( card( me, 1091 ), me.TeamIndex, 0 ) );
		foreach ( var splayer in new[] { foe, me, foe } ) // each burns a card; in its second turn the foe takes my phoenix (Mind Sway)
		{
			act( sgame, GameAction.BuildEndTurn( sgame.GetPlayer( sgame.CurrentPlayerIdx ), EndTurnStage.Hard ) );
			act( sgame, GameAction.BuildBurn( card( splayer, 1091 ) ) );
		}
		var phoenix = me.Team.GetCreatureFromLane( 0 );
		act( sgame, GameAction.BuildCastSpell( card( foe, 2004 ), phoenix.BuildActionTarget() ) );
		act( sgame, GameAction.BuildEndTurn( foe, EndTurnStage.Hard ) );
		// Fire Bolt, paid with my two mana, kills the 1-health phoenix while the foe controls it.
		act( sgame, GameAction.BuildCastSpell( card( me, 2001 ), phoenix.BuildActionTarget() ) ); // killed in my turn
		Assert.False( phoenix.IsAlive );
		Assert.Contains( phoenix.SCard, me.graveyard.Cards ); // not the foe's to bring back, nor mine while the foe controlled it
		// No creature is left on any of the foe's lanes, so the phoenix did not return under the
		// foe's control.
		Assert.All( Enumerable.Range( 0, sgame.LanesPerSide ), lane => Assert.Null( foe.Team.GetCreatureFromLane( lane ) ) );
	}

	[Fact]
	public void MoveTakesACreatureToAFreeNeighbouringLaneOnceATurn()
	{
		var sgame = setUpGame( 3, 1001 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		// The first whelp goes into lane 1. The two end turns below give it a turn on the board
		// before it moves.
		act( sgame, GameAction.BuildSummon( me.hand.First(), me.TeamIndex, 1 ) );
		act( sgame, GameAction.BuildEndTurn( me, EndTurnStage.Hard ) );
		act( sgame, GameAction.BuildEndTurn( sgame.GetPlayer( sgame.CurrentPlayerIdx ), EndTurnStage.Hard ) );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		// A second whelp fills lane 0, so the move into lane 0 finds it occupied.
		act( sgame, GameAction.BuildSummon( me.hand.First(), me.TeamIndex, 0 ) );
		var whelp = me.Team.GetCreatureFromLane( 1 );
		refused( sgame, me.Index, GameAction.BuildMove( whelp, me.TeamIndex, 0 ) ); // occupied
		refused( sgame, me.Index, GameAction.BuildMove( whelp, me.TeamIndex, 3 ) ); // not a neighbouring lane
		// Lane 2 is a free neighbour of lane 1, so this move is accepted.
		act( sgame, GameAction.BuildMove( whelp, me.TeamIndex, 2 ) );
		Assert.Same( whelp, me.Team.GetCreatureFromLane( 2 ) );
		Assert.Null( me.Team.GetCreatureFromLane( 1 ) );
		refused( sgame, me.Index, GameAction.BuildMove( whelp, me.TeamIndex, 1 ) ); // its move action is spent
	}

	[Fact]
	public void StealthHidesTheCreatureFromTheOpponentAlsoAfterAReload()
	{
		// Every card in each deck is 1092.
		var sgame = setUpGame( 3, 1092 );
		var me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
		act( sgame, GameAction.BuildBurn( me.hand.First() ) );
		act( sgame, GameAction.BuildSummon( me.hand.First(), me.TeamIndex, 0 ) ); // Veiled Stalker: Stealth
		// The same save-and-resume round trip as the mid-game test. The loaded game must hide the
		// stalker just as the original does.
		string json = Json.Write( sgame, Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence );
		Assert.True( Json.Parse( json, out SGame loaded, Json.OptionFlags.PerformVersioning ) );
		loaded.IsSimulation = true;
		GameSimulator.SetupGame( loaded, loaded.GameSetup.players[0].controller, true );
		GameSimulator.ResumeGame( loaded );
		Assert.Equal( sgame.Checksum( 0 ), loaded.Checksum( 0 ) );
		foreach ( var game in new[] { sgame, loaded } )
		{
			// Looked up through each game's own player, so the reloaded game is checked on its own
			// objects.
			var stalker = game.GetPlayer( me.Index ).Team.GetCreatureFromLane( 0 );
			Assert.True( stalker.HasStealth );
			Assert.False( SPlayer.IsRevealedToOpposingTeam( game, stalker.RevealedStealth, me.Index ) ); // the opponent does not know which card it is
			Assert.False( stalker.SCard.IsRevealed( foe.Index ) );
		}
	}

	// the first player burns the card that will answer, then the second player summons an Ember Whelp into lane 0
	static SCreature foeSummonsAWhelp( SGame sgame, SPlayer me, SPlayer foe, int answer )
	{
		// answer is a GUID that must be in my hand. First throws otherwise.
		act( sgame, GameAction.BuildBurn( me.hand.First( c => c.CardData.guid == new GUID( (ulong)answer ) ) ) );
		act( sgame, GameAction.BuildEndTurn( me, EndTurnStage.Hard ) );
		act( sgame, GameAction.BuildBurn( foe.hand.First( c => c.CardData.guid == new GUID( 1001 ) ) ) );
		act( sgame, GameAction.BuildSummon( foe.hand.First( c => c.CardData.guid == new GUID( 1001 ) ), foe.TeamIndex, 0 ) );
		act( sgame, GameAction.BuildEndTurn( foe, EndTurnStage.Hard ) );
		// By now the turn has passed back to me, and the whelp is fresh in the foe's lane 0.
		return foe.Team.GetCreatureFromLane( 0 );
	}

	/// <summary>
	/// Validates, then applies, always for the current player. A null from either call means the
	/// action was accepted.
	/// </summary>
	static void act( SGame sgame, GameAction action )
	{
		Assert.Null( GameSimulator.ValidateAction( sgame, sgame.CurrentPlayerIdx, action, out _, out _ ) );
		Assert.Null( GameSimulator.ApplyAction( sgame, sgame.CurrentPlayerIdx, action, false ) );
	}

	/// <summary>
	/// Validation must report a reason and must not change the game. Equal checksums before and
	/// after show that the refused action left no trace.
	/// </summary>
	static void refused( SGame sgame, int playerIndex, GameAction action )
	{
		uint checksum = sgame.Checksum( 0 );
		Assert.NotNull( GameSimulator.ValidateAction( sgame, playerIndex, action, out _, out _ ) );
		Assert.Equal( checksum, sgame.Checksum( 0 ) );
	}

	// each action is checked on a copy of the game first, as the server does, and must leave the game as the copy was left
	static void play( SGame sgame, int actions )
	{
		// Stops early once the game is over, so the budget is an upper bound.
		for ( int step = 0; step < actions && !sgame.IsGameOver; step++ )
		{
			var splayer = sgame.GetPlayer( sgame.CurrentPlayerIdx );
			var action = nextAction( sgame, splayer );
			// The validation's out checksum is the state it expects after the action.
			Assert.Null( GameSimulator.ValidateAction( sgame, splayer.Index, action, out _, out uint validatedChecksum ) );
			Assert.Null( GameSimulator.ApplyAction( sgame, splayer.Index, action, false ) );
			// If the game after application differs from that expectation, validation and
			// application have diverged.
			Assert.Equal( validatedChecksum, sgame.Checksum( 0 ) );
		}
	}

	// each player in turn burns its first card and summons the next into lane 0; then the first player acts again
	static void eachPlayerSummonsIntoLane0( SGame sgame, out SPlayer me, out SPlayer foe )
	{
		// Two turns, one per player, bring the turn back to the first player, who becomes me.
		for ( int turn = 0; turn < 2; turn++ )
		{
			var splayer = sgame.GetPlayer( sgame.CurrentPlayerIdx );
			act( sgame, GameAction.BuildBurn( splayer.hand.First() ) );
			act( sgame, GameAction.BuildSummon( splayer.hand.First(), splayer.TeamIndex, 0 ) );
			act( sgame, GameAction.BuildEndTurn( splayer, EndTurnStage.Hard ) );
		}
		me = sgame.GetPlayer( sgame.CurrentPlayerIdx );
		foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( me.Index ) );
	}

	/// <summary>
	/// With no cards given, eight GUIDs share the 32 slots, 4 copies each (32 / 8). Counts come
	/// from integer division, so 3 GUIDs give 10 each.
	/// </summary>
	static SGame setUpGame( ulong seed, params long[] cards )
	{
		cards = cards.Length > 0 ? cards : new long[] { 1001, 1002, 1003, 1004, 1005, 2001, 3001, 4001 };
		// The seed passed in drives GameSetup. The same seed and deck reproduce the same game.
		var setup = new GameSetup( DBID.Generate( DBID.Class.Other ), seed, MatchType.Versus, GameMode.FreeForAll );
		for ( int i = 0; i < 2; i++ )
		{
			var deck = new CardList();
			foreach ( var guid in cards )
			{
				deck.AddCard( new GUID( (ulong)guid ), (uint)(32 / cards.Length) );
			}
			var id = DBID.Generate( DBID.Class.Player, i + 1 );
			// Each player controls itself and starts at 20 health.
			setup.players.Add( new PlayerSetup { id = id, controller = id, name = "P" + i, deck = deck, health = 20 } );
		}
		var sgame = new SGame( setup, true );
		// The first player's controller is passed to SetupGame for this game.
		GameSimulator.SetupGame( sgame, setup.players[0].controller, true );
		GameSimulator.BeginGame( sgame );
		return sgame;
	}

	// burn the first card that cannot be paid for, summon what can be, attack across each lane, then end the turn
	static GameAction nextAction( SGame sgame, SPlayer splayer )
	{
		// The first creature in hand that can be paid for now.
		var castable = splayer.hand.FirstOrDefault( c => c.CardData.type == CardType.Creature && splayer.CanPayCastingCost( c ) );
		// The default of -1 matters: with no free lane, FirstOrDefault would otherwise give 0, a
		// real lane.
		int freeLane = Enumerable.Range( 0, sgame.LanesPerSide ).FirstOrDefault( l => splayer.Team.GetCreatureFromLane( l ) == null, -1 );
		if ( castable != null && freeLane >= 0 )
		{
			return GameAction.BuildSummon( castable, splayer.TeamIndex, freeLane );
		}
		// Otherwise the first hand card is burnt while a burn is still available this turn.
		if ( splayer.IsBurnActionAvailable )
		{
			return GameAction.BuildBurn( splayer.hand.First() );
		}
		var foe = sgame.GetPlayer( sgame.GetOppositePlayerIndex( splayer.Index ) );
		for ( int lane = 0; lane < sgame.LanesPerSide; lane++ )
		{
			var attacker = splayer.Team.GetCreatureFromLane( lane );
			// Attacks with the first creature that may attack across its own lane. Later calls
			// reach the other lanes once that one has acted.
			if ( attacker != null && attacker.CanAttackLane( sgame, foe.TeamIndex, lane ) )
			{
				return GameAction.BuildAttack( attacker, SGame.GetAttackTarget( foe, lane ) );
			}
		}
		// When nothing else applies the turn ends, so every turn ends after a finite number of
		// actions.
		return GameAction.BuildEndTurn( splayer, EndTurnStage.Hard );
	}
}
