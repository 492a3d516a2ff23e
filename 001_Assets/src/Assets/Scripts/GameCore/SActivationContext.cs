/*
 * Holds the state that an ability activation or an expression evaluation works with. Every public
 * constructor ends in the private constructor that sets all fields, which replaces a null actor or
 * a null target list with NullSEntity. Most constructors then derive relation from the game
 * through getRelation; the ones that are given a relation keep it. When only source and
 * destination lanes are given, they also serve as activator and target lanes. ValueStore may stay
 * null until GetOrCreateValueStore creates one.
 */
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// What an ability activation or an expression evaluation works with: the game, the acting entity, the triggers that
	/// fired, the targets (the first one is STarget), the relation of the target to the actor, the lanes involved and the
	/// named values of the activation.
	/// </summary>
	public struct SActivationContext
	{
		public SGame sgame;
		public ISEntity sactor;
		public TriggerSet triggers;
		public ACTargets targets;
		public Relation relation;
		public int srcLane;
		public int dstLane;
		public int activatorLane;
		public int targetLane;
		public IDictionary<string, object> ValueStore;

		public SActivationContext( SGame sgame, ISEntity sactor )
			: this( sgame, sactor, TriggerSet.None, NullSEntity.Instance )
		{
		}

		public SActivationContext( SGame sgame, ISEntity sactor, IDictionary<string, object> valueStore )
			: this( sgame, sactor, TriggerSet.None, NullSEntity.Instance, valueStore )
		{
		}

		public SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ISEntity starget, IDictionary<string, object> valueStore = null )
			: this( sgame, sactor, triggers, new ACTargets( starget ), Relation.Invalid, -1, -1, -1, -1, valueStore )
		{
			// The relation is computed in the body because getRelation reads sgame, sactor and
			// targets, which the chained constructor has to set first.
			relation = getRelation();
		}

		public SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ISEntity starget, Relation relation, IDictionary<string, object> valueStore )
			: this( sgame, sactor, triggers, new ACTargets( starget ), relation, -1, -1, -1, -1, valueStore )
		{
		}

		/// <summary>
		/// Both lane pairs are filled from the two values: for example (2, 0) gives src 2, dst 0,
		/// activator 2 and target 0.
		/// </summary>
		public SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ISEntity starget, int srcLane, int dstLane, IDictionary<string, object> valueStore = null )
			: this( sgame, sactor, triggers, new ACTargets( starget ), Relation.Invalid, srcLane, dstLane, srcLane, dstLane, valueStore )
		{
			relation = getRelation();
		}

		public SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ACTargets targets, IDictionary<string, object> valueStore = null )
			: this( sgame, sactor, triggers, targets, Relation.Invalid, -1, -1, -1, -1, valueStore )
		{
			relation = getRelation();
		}

		public SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ACTargets targets, int srcLane, int dstLane, IDictionary<string, object> valueStore = null )
			: this( sgame, sactor, triggers, targets, Relation.Invalid, srcLane, dstLane, srcLane, dstLane, valueStore )
		{
			relation = getRelation();
		}

		/// <summary>An activation with its first targets (those chosen) and its current ones, with their lanes.</summary>
		public SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ACTargets initialTargets, ACTargets targets, int srcLane, int dstLane, int activatorLane, int targetLane )
			: this( sgame, sactor, triggers, targets ?? initialTargets, Relation.Invalid, srcLane, dstLane, activatorLane, targetLane, null )
		{
			// The current targets take precedence; initialTargets are used only when targets is
			// null, and no value store is passed.
			relation = getRelation();
		}

		/// <summary>
		/// starget is used only when targets is null; the given relation is kept as it is, not
		/// derived.
		/// </summary>
		public SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ISEntity starget, ACTargets targets, Relation relation, int srcLane, int dstLane, int activatorLane, int targetLane, IDictionary<string, object> valueStore = null )
			: this( sgame, sactor, triggers, targets ?? new ACTargets( starget ), relation, srcLane, dstLane, activatorLane, targetLane, valueStore )
		{
		}

		SActivationContext( SGame sgame, ISEntity sactor, TriggerSet triggers, ACTargets targets, Relation relation, int srcLane, int dstLane, int activatorLane, int targetLane, IDictionary<string, object> valueStore )
		{
			this.sgame = sgame;
			// Because of this substitution, later code such as STarget and getRelation can use
			// sactor and targets.First without null checks; a null sgame is not replaced.
			this.sactor = sactor ?? NullSEntity.Instance;
			this.triggers = triggers;
			this.targets = targets ?? new ACTargets( NullSEntity.Instance );
			this.relation = relation;
			this.srcLane = srcLane;
			this.dstLane = dstLane;
			this.activatorLane = activatorLane;
			this.targetLane = targetLane;
			this.ValueStore = valueStore;
		}

		/// <summary>The same activation with other named values.</summary>
		public SActivationContext( SActivationContext context, IDictionary<string, object> valueStore )
		{
			this = context;
			// Every field is copied from the given context, and only the value store is swapped,
			// in this copy alone.
			ValueStore = valueStore;
		}

		Relation getRelation()
		{
			if ( sgame == null || sactor == null || targets == null )
			{
				return Relation.Invalid;
			}
			return sgame.GetRelation( sactor, targets.First );
		}

		/// <summary>The (first) target of the activation.</summary>
		public ISEntity STarget => targets != null ? targets.First : NullSEntity.Instance;

		public IEnumerable<ISEntity> GetTargets()
		{
			return targets ?? new ACTargets( NullSEntity.Instance );
		}

		/// <summary>The player acting: the one the game marks as acting, else the actor's player.</summary>
		public SPlayer ActingPlayer
		{
			get
			{
				// The game's acting player is used when it is a valid index, otherwise the actor's
				// player; for example, an acting index of -1 with an actor of player 1 gives
				// player 1. If neither index is valid, the result is null.
				int index = sgame.ActingPlayer;
				if ( !sgame.IsValidPlayerIndex( index ) )
				{
					index = sactor.GetPlayerIdx( sgame );
				}
				return sgame.IsValidPlayerIndex( index ) ? sgame.GetPlayer( index ) : null;
			}
		}

		/// <summary>The actor's team.</summary>
		public STeam Team => sgame.GetTeam( sactor.GetTeamIndex( sgame ) );

		public IDictionary<string, object> GetOrCreateValueStore()
		{
			// This is a struct, so the new dictionary is stored only in the copy this method runs
			// on; a copy made earlier still has a null ValueStore.
			if ( ValueStore == null )
			{
				ValueStore = new Dictionary<string, object>();
			}
			return ValueStore;
		}

		public override string ToString()
		{
			return string.Format( "SActivationContext(actor:{0} triggers:{1} targets:{2})", sactor, triggers, targets );
		}
	}
}
