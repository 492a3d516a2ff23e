/*
 * A value type describing one game move. Its static Build methods turn the acting player, card or
 * creature into an ActionTarget actor, put any lane, slot or chosen entity in a targets array
 * (usually one element long, via one()), and pack a single integer into value0, with optional
 * named integers in values. Equality compares type, actor, value0 and each target in order, and
 * the hash mixes only type, actor and value0, so equal actions hash alike. TargetCount and Target
 * let readers skip a null check on the array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One move of a player, as it is simulated, sent to the server and kept in the game's history: what kind of move,
	/// who acts (actor), on what (targets), one number (value0: an ability index, an end turn stage, a slot...) and, for
	/// choices made while casting, named values.
	/// </summary>
	[Serializable]
	[Readable]
	public struct GameAction : IEquatable<GameAction>
	{
		/// <summary>
		/// Members are numbered in declaration order, with Invalid as 0, so a default-constructed
		/// GameAction has type Invalid; inserting a member renumbers every later one and changes
		/// their hash codes.
		/// </summary>
		public enum Type
		{
			Invalid,
			EndTurn,
			Burn,
			Summon,
			SummonOutOfTurn,
			EnchantLane,
			EnchantLaneOutOfTurn,
			CastSpell,
			CastSpellOutOfTurn,
			CastArtifact,
			CastArtifactOutOfTurn,
			Attack,
			Move,
			SwapMove,
			ActivateAbility,
			ActivateTriggeredAbility,
			Discard,
			DiscardEffect,
			DivinationChoice,
			ShuffleHandCardsIntoLibrary,
			Pillage,
			NoActionOutOfTurn,
			ForceDecision,
			Concede,
			Retry,
			Event,
		}

		/// <summary>
		/// A shared empty action: null targets give TargetCount 0 and Target ActionTarget.None, and
		/// value0 is 0.
		/// </summary>
		public static readonly GameAction Invalid = new GameAction( Type.Invalid, ActionTarget.None, null, 0 );

		public Type type;
		public ActionTarget actor;
		/// <summary>
		/// May be null; TargetCount and Target treat null as no targets.
		/// </summary>
		[OmitIfDefault]
		public ActionTarget[] targets;
		/// <summary>
		/// Its meaning depends on type, as set by the builders: the end turn stage for EndTurn, an
		/// emote index for Concede and Retry, a slot index for CastArtifact and Pillage, an ability
		/// index for ability activations, and 1 or 0 (end of turn or not) for Discard.
		/// </summary>
		[OmitIfDefault]
		public int value0;
		/// <summary>
		/// Null unless a BuildActivateAbility overload that takes values or a value store fills it;
		/// it takes no part in Equals, GetHashCode or ToString.
		/// </summary>
		[OmitIfDefault]
		public Dictionary<string, int> values;

		/// <summary>
		/// The array and dictionary references are stored as given, so later changes to the
		/// caller's array or dictionary show through this action.
		/// </summary>
		public GameAction( Type type, ActionTarget actor, ActionTarget[] targets, int value0, Dictionary<string, int> values = null )
		{
			this.type = type;
			this.actor = actor;
			this.targets = targets;
			this.value0 = value0;
			this.values = values;
		}

		/// <summary>
		/// Counting a null array as zero lets Equals and ToString loop over targets without a null
		/// check.
		/// </summary>
		public int TargetCount => targets != null ? targets.Length : 0;

		/// <summary>The first target (ActionTarget.None when there is none).</summary>
		public ActionTarget Target => TargetCount > 0 ? targets[0] : ActionTarget.None;

		public bool TryGetValue( string key, out int value )
		{
			// The out value must be assigned even when values is null, which leaves the result at
			// 0; a missing key also yields 0.
			value = 0;
			return values != null && values.TryGetValue( key, out value );
		}

		/// <summary>
		/// Wraps one target in a fresh one-element array, so each builder that uses it allocates a
		/// new array.
		/// </summary>
		static ActionTarget[] one( ActionTarget target ) => new[] { target };

		/// <summary>
		/// The stage enum is stored as its integer in value0; the two overloads differ only in the
		/// player's interface type.
		/// </summary>
		public static GameAction BuildEndTurn( ISEntity player, EndTurnStage stage ) => new GameAction( Type.EndTurn, player.BuildActionTarget(), null, (int)stage );
		public static GameAction BuildEndTurn( IEntity player, EndTurnStage stage ) => new GameAction( Type.EndTurn, player.BuildActionTarget(), null, (int)stage );

		/// <summary>The player concedes (its team loses): the action names it and the emote the winner may show.</summary>
		public static GameAction BuildConcede( IEntity player, uint wonByEmoteIndex ) => new GameAction( Type.Concede, player.BuildActionTarget(), null, (int)wonByEmoteIndex );

		/// <summary>
		/// The emote index is stored unchanged in value0.
		/// </summary>
		public static GameAction BuildRetry( IEntity player, int emoteIndex ) => new GameAction( Type.Retry, player.BuildActionTarget(), null, emoteIndex );

		/// <summary>
		/// Carries only the player: no targets and a value0 of 0.
		/// </summary>
		public static GameAction BuildForceDecision( SPlayer player ) => new GameAction( Type.ForceDecision, player.BuildActionTarget(), null, 0 );

		public static GameAction BuildNoActionOutOfTurn( SPlayer player ) => new GameAction( Type.NoActionOutOfTurn, player.BuildActionTarget(), null, 0 );
		public static GameAction BuildNoActionOutOfTurn( IEntity player ) => new GameAction( Type.NoActionOutOfTurn, player.BuildActionTarget(), null, 0 );

		/// <summary>Burns a card of the hand for a mana gem.</summary>
		public static GameAction BuildBurn( SCard card ) => new GameAction( Type.Burn, card.BuildActionTarget(), null, 0 );

		/// <summary>
		/// Team and lane live only in the single lane target, and value0 stays 0; for example, team
		/// 1 and lane 2 give targets[0] = BuildLane(1, 2).
		/// </summary>
		public static GameAction BuildSummon( SCard card, int team, int lane ) => new GameAction( Type.Summon, card.BuildActionTarget(), one( ActionTarget.BuildLane( team, lane ) ), 0 );

		public static GameAction BuildSummonOutOfTurn( SCard card, int team, int lane ) => new GameAction( Type.SummonOutOfTurn, card.BuildActionTarget(), one( ActionTarget.BuildLane( team, lane ) ), 0 );

		public static GameAction BuildEnchantLane( SCard card, int team, int lane ) => new GameAction( Type.EnchantLane, card.BuildActionTarget(), one( ActionTarget.BuildLane( team, lane ) ), 0 );

		public static GameAction BuildEnchantLaneOutOfTurn( SCard card, int team, int lane ) => new GameAction( Type.EnchantLaneOutOfTurn, card.BuildActionTarget(), one( ActionTarget.BuildLane( team, lane ) ), 0 );

		public static GameAction BuildCastSpell( SCard card, ActionTarget target ) => new GameAction( Type.CastSpell, card.BuildActionTarget(), one( target ), 0 );

		public static GameAction BuildCastSpellOutOfTurn( SCard card, ActionTarget target ) => new GameAction( Type.CastSpellOutOfTurn, card.BuildActionTarget(), one( target ), 0 );

		/// <summary>
		/// The slot appears twice: as a target built against the card's game, and as its index in
		/// value0.
		/// </summary>
		public static GameAction BuildCastArtifact( SCard card, SPlayerModifierSlot slot ) => new GameAction( Type.CastArtifact, card.BuildActionTarget(), one( ActionTarget.BuildPlayerModifierSlot( card.SGame, slot ) ), slot.SlotIndex );

		public static GameAction BuildCastArtifactOutOfTurn( SCard card, SPlayerModifierSlot slot ) => new GameAction( Type.CastArtifactOutOfTurn, card.BuildActionTarget(), one( ActionTarget.BuildPlayerModifierSlot( card.SGame, slot ) ), slot.SlotIndex );

		/// <summary>
		/// The attacker can be any ISEntity, not only a creature.
		/// </summary>
		public static GameAction BuildAttack( ISEntity attacker, ActionTarget target ) => new GameAction( Type.Attack, attacker.BuildActionTarget(), one( target ), 0 );

		public static GameAction BuildMove( SCreature creature, int team, int lane ) => new GameAction( Type.Move, creature.BuildActionTarget(), one( ActionTarget.BuildLane( team, lane ) ), 0 );

		/// <summary>
		/// The creature to swap with is the single target.
		/// </summary>
		public static GameAction BuildSwapMove( SCreature creature, SCreature other ) => new GameAction( Type.SwapMove, creature.BuildActionTarget(), one( other.BuildActionTarget() ), 0 );

		/// <summary>
		/// The values dictionary is stored as given, without conversion.
		/// </summary>
		public static GameAction BuildActivateAbility( ISEntity actor, ActionTarget target, int abilityIndex = 0, Dictionary<string, int> values = null ) => new GameAction( Type.ActivateAbility, actor.BuildActionTarget(), one( target ), abilityIndex, values );

		public static GameAction BuildActivateAbility( IEntity actor, ActionTarget target, int abilityIndex = 0 ) => new GameAction( Type.ActivateAbility, actor.BuildActionTarget(), one( target ), abilityIndex );

		/// <summary>
		/// Targets are taken as given; a null array acts as no targets.
		/// </summary>
		public static GameAction BuildActivateAbility( ActionTarget actor, ActionTarget[] targets, int abilityIndex ) => new GameAction( Type.ActivateAbility, actor, targets, abilityIndex );
		/// <summary>The same with the choices made on the way (e.g. "CastingChoice"), each an integer, kept as the action's values.</summary>
		public static GameAction BuildActivateAbility( ActionTarget actor, ActionTarget[] targets, int abilityIndex, Dictionary<string, object> valueStore )
		{
			// Values stays null when no store is given, so the action then has no values rather
			// than an empty dictionary.
			Dictionary<string, int> values = null;
			if ( valueStore != null )
			{
				values = new Dictionary<string, int>();
				foreach ( var pair in valueStore )
				{
					// Convert.ToInt32 turns a null value into 0, rounds a double to nearest with
					// halves to even (2.5 becomes 2), parses a string, and throws on anything it
					// cannot convert, which aborts the whole build.
					values[pair.Key] = Convert.ToInt32( pair.Value );
				}
			}
			return new GameAction( Type.ActivateAbility, actor, targets, abilityIndex, values );
		}

		public static GameAction BuildActivateTriggeredAbility( ActionTarget actor, ActionTarget target, int abilityIndex ) => new GameAction( Type.ActivateTriggeredAbility, actor, one( target ), abilityIndex );

		public static GameAction BuildActivateTriggeredAbility( ActionTarget actor, ActionTarget[] targets, int abilityIndex ) => new GameAction( Type.ActivateTriggeredAbility, actor, targets, abilityIndex );

		/// <summary>Discards the target cards (at the end of a turn with too many cards in hand, or by choice).</summary>
		public static GameAction BuildDiscard( SPlayer player, ActionTarget[] targets, bool endOfTurn ) => new GameAction( Type.Discard, player.BuildActionTarget(), targets, endOfTurn ? 1 : 0 );
		/// <summary>
		/// The end of turn flag becomes value0, 1 for true and 0 for false, which is the only part
		/// that tells the two Discard uses apart.
		/// </summary>
		public static GameAction BuildDiscard( IEntity player, ActionTarget[] targets, bool endOfTurn ) => new GameAction( Type.Discard, player.BuildActionTarget(), targets, endOfTurn ? 1 : 0 );

		/// <summary>
		/// Told apart from Discard only by its type; value0 is always 0.
		/// </summary>
		public static GameAction BuildDiscardEffect( SPlayer player, ActionTarget[] targets ) => new GameAction( Type.DiscardEffect, player.BuildActionTarget(), targets, 0 );

		/// <summary>
		/// The chosen candidate card is the single target.
		/// </summary>
		public static GameAction BuildDivinationChoice( SPlayer player, SCard candidate ) => new GameAction( Type.DivinationChoice, player.BuildActionTarget(), one( candidate.BuildActionTarget() ), 0 );

		/// <summary>
		/// Card order is kept in the targets; an empty list gives a zero-length array, which
		/// compares equal to a null one.
		/// </summary>
		public static GameAction BuildShuffleHandCardsIntoLibrary( SPlayer player, List<SCard> cards )
		{
			var targets = new ActionTarget[cards.Count];
			for ( int i = 0; i < cards.Count; i++ )
			{
				targets[i] = cards[i].BuildActionTarget();
			}
			return new GameAction( Type.ShuffleHandCardsIntoLibrary, player.BuildActionTarget(), targets, 0 );
		}

		/// <summary>
		/// The source is passed as an ActionTarget rather than built from an entity, and the slot
		/// index goes in value0.
		/// </summary>
		public static GameAction BuildPillage( ActionTarget source, ActionTarget target, int slotIndex ) => new GameAction( Type.Pillage, source, one( target ), slotIndex );

		public bool Equals( GameAction other )
		{
			// The scalar fields are checked first, and unequal target counts return before the
			// loop, so indexing other.targets stays in range. Values is never compared, so two
			// actions that differ only in values are equal.
			if ( type != other.type || !actor.Equals( other.actor ) || value0 != other.value0 || TargetCount != other.TargetCount )
			{
				return false;
			}
			for ( int i = 0; i < TargetCount; i++ )
			{
				// Order matters: the same targets in a different order make the actions unequal.
				if ( !targets[i].Equals( other.targets[i] ) )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Null or a boxed value of another type gives false.
		/// </summary>
		public override bool Equals( object obj ) => obj is GameAction other && Equals( other );
		/// <summary>
		/// Built from the same fields Equals checks, so equal actions share a hash. For example, an
		/// EndTurn action (type 1) starts from 1 × 397 = 397, which is then XORed with the actor's
		/// hash and value0.
		/// </summary>
		public override int GetHashCode() => ((int)type * 397) ^ actor.GetHashCode() ^ value0;
		/// <summary>
		/// Both operators call the typed Equals, so comparing two actions boxes neither.
		/// </summary>
		public static bool operator ==( GameAction a, GameAction b ) => a.Equals( b );
		public static bool operator !=( GameAction a, GameAction b ) => !a.Equals( b );

		public override string ToString()
		{
			var text = new StringBuilder();
			// Produces text such as "GameAction(Attack actor:A target:B value:0)", where A and B
			// are the targets' own strings.
			text.AppendFormat( "GameAction({0} actor:{1}", type, actor );
			for ( int i = 0; i < TargetCount; i++ )
			{
				text.AppendFormat( " target:{0}", targets[i] );
			}
			// Values is not printed, so actions that differ only there read alike in logs.
			return text.AppendFormat( " value:{0})", value0 ).ToString();
		}
	}
}
