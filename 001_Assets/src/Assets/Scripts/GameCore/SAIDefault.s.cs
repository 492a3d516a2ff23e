using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The AI of AIType.Default: lists every action the rules allow it now (SAIBase.ListActions), tries each on a copy of the
	/// game through GameSimulator.ValidateAction, and picks the one whose game scores best for it (SAIBase.EvalScore).
	/// Ending the turn is the choice unless another action scores better.
	/// </summary>
	public class SAIDefault : SAIBase, SAIBase.IActionEvaluator
	{
		struct Candidate
		{
			public GameAction action;
			public float scoreModifier;
		}

		readonly SGame sgame;
		readonly IRng rng;
		readonly List<Candidate> candidates = new List<Candidate>();
		AIDecisionType lastDecision;

		public SAIDefault( AIData aiData, SGame sgame, int playerIndex, ulong rngseed )
			: base( aiData, sgame, playerIndex, new SAILongTermMemory() )
		{
			this.sgame = sgame;
			rng = new Rng( (uint)rngseed );
		}

		protected override bool Think()
		{
			candidates.Clear();
			ListActions( sgame.CloneForValidation(), this );
			GameAction best = GameAction.Invalid;
			float bestScore = float.MinValue;
			foreach ( Candidate candidate in candidates )
			{
				totalMovesConsidered++;
				if ( GameSimulator.ValidateAction( sgame, me, candidate.action, out SGame result, out _ ) != null )
				{
					movesRejected++;
					continue;
				}
				float score = EvalScore( result, me ) + candidate.scoreModifier;
				// an end of turn is listed last: on a tie the AI stops rather than repeat moves that change nothing
				bool endsTurn = candidate.action.type == GameAction.Type.EndTurn;
				if ( best == GameAction.Invalid || score > bestScore || endsTurn && score >= bestScore )
				{
					best = candidate.action;
					bestScore = score;
				}
			}
			bestAction = best;
			this.bestScore = bestScore;
			return false; // one pass is the whole search
		}

		protected override bool ChooseAction()
		{
			return bestAction != GameAction.Invalid;
		}

		// IActionEvaluator: every action the rules allow is a candidate; moves must earn their keep
		public IRng Rng => rng;

		public void Init( SGame sg, SPlayer pl )
		{
			lastDecision = AIDecisionType.None;
		}

		public AIDecisionType GetNextDecisionType()
		{
			switch ( lastDecision )
			{
				case AIDecisionType.None: lastDecision = AIDecisionType.Burn; break;
				case AIDecisionType.Burn: lastDecision = AIDecisionType.Play; break;
				case AIDecisionType.Play: lastDecision = AIDecisionType.Act; break;
				default: return AIDecisionType.None;
			}
			return lastDecision;
		}

		public bool EvalBurn( SGame sg, SPlayer pl, SCard card ) => true;
		public bool EvalSummon( SGame sg, SPlayer pl, SCard card, int lane ) => true;
		public bool EvalCastSpell( SGame sg, SPlayer pl, SCard card ) => true;
		public uint EvalCastSpell( SGame sg, SPlayer pl, SCard card, ISEntity target, out float scoremod ) { scoremod = 0; return DefaultEvalWeight; }
		public bool EvalCastLane( SGame sg, SPlayer pl, SCard card, int lane ) => true;
		public uint EvalMove( SGame sg, SPlayer pl, SCreature creature, out float scoremod ) { scoremod = DefaultMoveModifier; return DefaultMoveWeight; }
		public bool EvalActivateAbility( SGame sg, SPlayer pl, SCreature creature, SCardAbility ability ) => true;
		public uint EvalActivateAbility( SGame sg, SPlayer pl, SCreature creature, SCardAbility ability, ISEntity target, out float scoremod ) { scoremod = 0; return DefaultEvalWeight; }
		public bool EvalActivateAbility( SGame sg, SPlayer pl, SPlayerModifier artifact, SCardAbility ability ) => true;
		public uint EvalActivateAbility( SGame sg, SPlayer pl, SPlayerModifier artifact, SCardAbility ability, ISEntity target, out float scoremod ) { scoremod = 0; return DefaultEvalWeight; }
		public bool EvalActivateAbility( SGame sg, SPlayer pl, SRelic srelic, SCardAbility ability ) => true;
		public uint EvalActivateAbility( SGame sg, SPlayer pl, SRelic srelic, SCardAbility ability, ISEntity target, out float scoremod ) { scoremod = 0; return DefaultEvalWeight; }
		public bool EvalActivateTriggeredAbility( SGame sg, SPlayer pl, ISEntity sentity, SCardAbility ability ) => true;
		public uint EvalActivateTriggeredAbility( SGame sg, SPlayer pl, ISEntity sentity, SCardAbility ability, ISEntity target, out float scoremod ) { scoremod = 0; return DefaultEvalWeight; }
		public uint EvalEndTurn( SGame sg, SPlayer pl, out float scoremod ) { scoremod = 0; return DefaultEvalWeight; }

		public void AddAction( SGame sg, SPlayer pl, GameAction action, uint weight, float scoreModifier )
		{
			candidates.Add( new Candidate { action = action, scoreModifier = scoreModifier } );
		}
	}
}
