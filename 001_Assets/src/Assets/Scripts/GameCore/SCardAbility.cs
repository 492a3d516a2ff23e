using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One ability instance held by a card (or player): the ability data it plays, the card it came from, the entity that
	/// granted it, how it expires, its values and cost, and whether it is silenced or used this turn.
	/// </summary>
	[Serializable]
	public class SCardAbility
	{
		/// <summary>
		/// These bits are saved and summed into the checksum as numbers, so renumbering one changes
		/// stored and compared states.
		/// </summary>
		[Flags]
		public enum Flags
		{
			None = 0,
			ExpiresAtEndOfTurn = 1 << 0,
			ExpiresAtBeginningOfTurn = 1 << 1,
			ExpiresWhenSourceLeaves = 1 << 2,
			ExpiresWhenSourceUnoccupied = 1 << 3,
			ExpiresWhenSourceOutOfRange = 1 << 4,
			ExpiresWhenSourceRelationChanged = 1 << 5,
			PersistWhileEval = 1 << 6,
			PersistOutOfPlay = 1 << 7,
			AbilitySource = 1 << 8,
			Unsilenceable = 1 << 9,
			NonBaseAbility = 1 << 10,
			IsTagRestrictedAbility = 1 << 11,
			AbilityIid = 1 << 12,
			Silenced = 1 << 13,
			Suppressed = 1 << 14,
			/// <summary>
			/// Every expiry bit together.
			/// </summary>
			Expiring = ExpiresAtEndOfTurn | ExpiresAtBeginningOfTurn | ExpiresWhenSourceLeaves | ExpiresWhenSourceUnoccupied | ExpiresWhenSourceOutOfRange | ExpiresWhenSourceRelationChanged,
		}

		[SerializeToJson]
		GUID abilityGuid;
		public IID iid;
		[OmitIfDefault]
		public GUID cardGuid;
		[OmitIfDefault]
		public IID source;
		[OmitIfDefault]
		public Flags flags;
		[OmitIfDefault]
		public AbilityValue[] values;
		[OmitIfDefault]
		public SCardAbilityCost cost;
		[OmitIfDefault]
		public uint revealedStealth;
		/// <summary>
		/// -1 means never activated; Activate sets it to the game's turn. In the checksum it counts
		/// as 0xFFFFFFFF.
		/// </summary>
		public int usedOnTurn = -1;

		[NonSerialized, OmitFromChecksum]
		CardAbilityData data;

		SCardAbility()
		{
		}

		public SCardAbility( CardAbilityData data, GUID cardGuid, Flags flags, AbilityValue[] values, uint revealedStealth )
			: this( data, cardGuid, null, flags, values, IID.Invalid, IID.Invalid, revealedStealth )
		{
		}

		public SCardAbility( CardAbilityData data, GUID cardGuid, SCardAbilityCost cost, Flags flags, AbilityValue[] values, IID source, IID iid, uint revealedStealth )
		{
			this.data = data;
			// Without data the GUID is invalid, and Data stays null from then on.
			this.abilityGuid = data != null ? data.guid : GUID.Invalid;
			this.cardGuid = cardGuid;
			this.cost = cost;
			this.flags = flags;
			this.values = values;
			this.source = source;
			this.iid = iid;
			this.revealedStealth = revealedStealth;
		}

		/// <summary>An ability read where its data is wanted (the history's cast abilities); null stays null.</summary>
		public static implicit operator CardAbilityData( SCardAbility ability ) => ability != null ? ability.Data : null;

		public CardAbilityData Data
		{
			get
			{
				// data is not saved, so after loading it is looked up from the GUID. A lookup that
				// finds nothing is retried on the next read.
				if ( data == null && abilityGuid != GUID.Invalid )
				{
					data = CardAbilityDatabase.Instance.GetCardAbilityData( abilityGuid );
				}
				return data;
			}
		}

		public GUID Guid => abilityGuid;
		public IID Iid => iid;
		public IID Source => source;
		public GUID CardGuid => cardGuid;
		/// <summary>
		/// Looked up on every read, not cached; null when the ability has no card.
		/// </summary>
		public CardData CardData => cardGuid != GUID.Invalid ? CardDatabase.Instance.GetCardData( cardGuid, "SCardAbility" ) : null;
		public string Name => Data != null ? Data.name : "(null)";
		public SCardAbilityCost Cost => cost;
		public bool HasCost => cost != null && cost.HasCost;
		public Flags AbilityFlags => flags;
		public bool IsNonBase => (flags & Flags.NonBaseAbility) != 0;
		public bool ExpiresWhenSourceLeaves => (flags & Flags.ExpiresWhenSourceLeaves) != 0;

		public int GetManaCost( ManaType manaType )
		{
			// costMana is indexed by ManaType. No cost, no array or a short array all give 0.
			return cost != null && cost.costMana != null && (int)manaType < cost.costMana.Length ? cost.costMana[(int)manaType] : 0;
		}

		/// <summary>True when one card of a graveyard can be the target of the ability for that trigger.</summary>
		public bool HasGraveyardTargets( SGame sgame, ISEntity sactor, Trigger trigger )
		{
			// Every player's graveyard is searched, the actor's own included; the first card that
			// fits ends the search.
			foreach ( var player in sgame.players )
			{
				foreach ( var card in player.Graveyard.Cards )
				{
					if ( IsTriggeredOnTarget( new SActivationContext( sgame, sactor, trigger, card ) ) )
					{
						return true;
					}
				}
			}
			return false;
		}
		public IEval<long> TargetsMin => Data.TargetsMin;
		public IEval<long> TargetsMax => Data.TargetsMax;
		public bool OncePerTurn => Data != null && Data.OncePerTurn;

		/// <summary>The values of the ability: its own, else those of its first effect.</summary>
		public AbilityValue[] Values
		{
			get
			{
				// An empty own array counts as none. When nothing is found, a new empty array is
				// returned, never null.
				if ( values != null && values.Length > 0 )
				{
					return values;
				}
				var effect = Data != null ? Data.effects[0] : null;
				return effect != null && effect.Values != null ? effect.Values : new AbilityValue[0];
			}
		}

		/// <summary>A silenced or suppressed ability does nothing.</summary>
		public bool IsAlive => (flags & (Flags.Silenced | Flags.Suppressed)) == 0;

		public bool IsSilenced
		{
			get => (flags & Flags.Silenced) != 0;
			// Unsilenceable refuses only the setting of Silenced; clearing it always works.
			set => flags = value && (flags & Flags.Unsilenceable) == 0 ? flags | Flags.Silenced : flags & ~Flags.Silenced;
		}

		public bool IsSuppressed
		{
			get => (flags & Flags.Suppressed) != 0;
			// Suppression has no such guard, so it applies even to unsilenceable abilities.
			set => flags = value ? flags | Flags.Suppressed : flags & ~Flags.Suppressed;
		}

		/// <summary>Abilities that execute when granted instead of waiting in the trigger queue.</summary>
		public bool IsExecuteImmediate => Data != null && (Data.abilityFlags & CardAbilityData.Flags.ExecuteImmediately) != 0;

		public bool IsTriggered( Trigger trigger )
		{
			return Data != null && Data.IsTriggered( trigger );
		}

		public bool IsTriggered( TriggerSet triggers )
		{
			return Data != null && Data.IsTriggered( triggers );
		}

		/// <summary>
		/// True when the ability is alive, fires on the context's triggers, its conditions hold, and one of its effects can
		/// act on the context's target.
		/// </summary>
		public bool IsTriggeredOnTarget( SActivationContext context )
		{
			// Each check stops the test at the first one that fails.
			if ( !IsAlive || Data == null || !Data.IsTriggered( context.triggers ) )
			{
				return false;
			}
			if ( !CardAbilityData.EvaluateConditionEval( Data.conditionEval, ref context ) )
			{
				return false;
			}
			// An Activate trigger is checked against the activation condition, and any other
			// trigger against the trigger condition. conditionEval applies to both.
			if ( !CardAbilityData.EvaluateConditionEval( context.triggers.HasTrigger( Trigger.Activate ) ? Data.activationConditionEval : Data.triggerConditionEval, ref context ) )
			{
				return false;
			}
			// Empty effect slots are skipped, and the first effect that can reach the target is
			// enough.
			for ( int i = 0; i < Data.effects.Length; i++ )
			{
				var effectData = Data.effects[i];
				if ( effectData == null || effectData.Effect == null )
				{
					continue;
				}
				if ( effectData.Effect.CanTarget( context, this, i, false ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks an effect's target against its flags, tags and range and gives the entity the effect acts on (the
		/// target, which InheritTarget keeps, or the one the flags redirect it to: the actor, the actor's or the target's
		/// player or that player's opponent, the creature or lane enchantment in the actor's lane, the entity that granted the ability).
		/// </summary>
		public bool EffectCanTarget( SActivationContext context, int effectIndex, bool evaluateForTriggerScheduling, TargetFlagSet targetFlags, HashSet<string> targetTags, int maxRange, out ISEntity target )
		{
			target = context.STarget;
			SGame sgame = context.sgame;
			// With no target flags the target passes unchecked, even when it is null or
			// NullSEntity.
			if ( targetFlags == TargetFlagPreset.None )
			{
				return true;
			}
			// Only the first matching flag in this order redirects. With none of them, the
			// context's target stays.
			if ( targetFlags.TargetsActivator )
			{
				target = context.sactor;
			}
			else if ( targetFlags.TargetsEffectController )
			{
				target = sgame.GetPlayer( context.sactor.GetPlayerIdx( sgame ) );
			}
			else if ( targetFlags.TargetsOpposingPlayer )
			{
				target = sgame.GetOppositePlayer( context.sactor.GetPlayerIdx( sgame ) );
			}
			else if ( targetFlags.HasFlags( TargetFlag.TargetController ) )
			{
				target = sgame.GetPlayer( context.STarget.GetPlayerIdx( sgame ) );
			}
			else if ( targetFlags.HasFlags( TargetFlag.TargetOpposingController ) )
			{
				target = sgame.GetOppositePlayer( context.STarget.GetPlayerIdx( sgame ) );
			}
			else if ( targetFlags.HasFlags( TargetFlag.OccupyingCreature ) )
			{
				target = new EvalOccupyingCreature().Evaluate( ref context );
			}
			else if ( targetFlags.HasFlags( TargetFlag.OccupyingLaneEnchantment ) )
			{
				target = sgame.GetPlayer( context.sactor.GetPlayerIdx( sgame ) ).Team.GetEnchantmentFromLane( context.sactor.Lane );
			}
			else if ( targetFlags.HasFlags( TargetFlag.AbilitySource ) )
			{
				target = sgame.GetEntity( source );
			}
			// NullSEntity counts as no target, just as null does.
			if ( target == null || target == NullSEntity.Instance )
			{
				return false;
			}
			if ( !targetFlags.CanTargetType( target.ActionTargetType ) )
			{
				return false;
			}
			if ( !targetFlags.CanTargetRelation( sgame.GetRelation( context.sactor, target ) ) )
			{
				return false;
			}
			// Compared by IID, not by reference.
			if ( !targetFlags.CanTargetSelf && target.Iid == context.sactor.Iid )
			{
				return false;
			}
			// An empty tag set sets no limit. Otherwise one shared tag is enough.
			if ( targetTags != null && targetTags.Count > 0 )
			{
				var card = target.SCard;
				if ( card == null || card.Tags == null || !targetTags.Overlaps( card.Tags ) )
				{
					return false;
				}
			}
			// A negative maxRange, or an entity outside any lane (Lane -1), skips the range check.
			// With the actor in lane 1, the target in lane 3 and maxRange 1, a distance of 2 is
			// too far.
			if ( maxRange >= 0 && context.sactor.Lane >= 0 && target.Lane >= 0 && Math.Abs( context.sactor.Lane - target.Lane ) > maxRange )
			{
				return false;
			}
			return true;
		}

		/// <summary>The player the ability's targets belong to when its flags name only one relation, else -1.</summary>
		public int GetDeducedTargetPlayer( SGame sgame, ISEntity sactor, SPlayer splayer )
		{
			var targetFlags = Data.targetFlags;
			// The relation bits, masked down, must equal a single relation; Owner together with
			// Opponent matches neither test.
			if ( targetFlags.TargetsEffectController || (targetFlags & TargetFlagPreset.AnyRelation) == TargetFlagPreset.Owner )
			{
				return splayer.Index;
			}
			if ( targetFlags.TargetsOpposingPlayer || (targetFlags & TargetFlagPreset.AnyRelation) == TargetFlagPreset.Opponent )
			{
				return sgame.GetOppositePlayerIndex( splayer.Index );
			}
			// An ally exists only in a four-player game.
			if ( (targetFlags & TargetFlagPreset.AnyRelation) == TargetFlagPreset.Ally && sgame.IsFourPlayer )
			{
				return sgame.GetAlliedPlayerIndex( splayer.Index );
			}
			return -1;
		}

		/// <summary>True (with the target) when the ability's flags leave it a single possible target.</summary>
		public bool GetInferredTarget( SGame sgame, ISEntity sactor, SPlayer splayer, out ActionTarget actionTarget )
		{
			ISEntity target = null;
			var targetFlags = Data.targetFlags;
			if ( targetFlags == TargetFlagPreset.None )
			{
				// An ability without target flags needs no target and counts as inferred, with
				// NullSEntity as its target.
				target = NullSEntity.Instance;
			}
			else if ( targetFlags.TargetsActivator )
			{
				target = sactor;
			}
			else if ( targetFlags.TargetsEffectController )
			{
				target = splayer;
			}
			else if ( targetFlags.TargetsOpposingPlayer )
			{
				target = sgame.GetOppositePlayer( splayer.Index );
			}
			// Relation-only flags leave several candidates, so no target is inferred and false is
			// returned.
			actionTarget = target != null ? target.BuildActionTarget() : ActionTarget.None;
			return target != null;
		}

		/// <summary>
		/// Plays the ability's effects on the context. consumed tells that the ability goes away once used.
		/// Returns an error text, or null.
		/// </summary>
		public string Activate( SActivationContext context, out bool consumed )
		{
			// Set before the data check, so the out value is assigned on every path; without data
			// it is false.
			consumed = Data != null && (Data.abilityFlags & CardAbilityData.Flags.RemoveOnActivate) != 0;
			if ( !XDebug.Verify( Data != null, "Ability without data: {0}", abilityGuid ) )
			{
				return "ability data missing";
			}
			// Marked used before any effect runs, so an ability whose effects fail or fizzle still
			// counts as used this turn.
			usedOnTurn = context.sgame.Turn;
			for ( int i = 0; i < Data.effects.Length; i++ )
			{
				if ( Data.effects[i] == null || Data.effects[i].Effect == null )
				{
					continue;
				}
				// The repeat count is truncated to int, and zero or less skips the effect.
				int repeat = Data.effects[i].RepeatEval != null ? (int)Data.effects[i].RepeatEval.Evaluate( ref context ) : 1;
				for ( int n = 0; n < repeat; n++ )
				{
					var result = ActivateWithFx( ref context, this, i, false );
					// An error ends the whole activation at once and is passed up.
					if ( result.Error != null )
					{
						return result.Error;
					}
					// A cascade stop skips the remaining repeats and effects and returns null,
					// which is not an error.
					if ( !result.Success && Data.effectCascadeType == AbilityCascadeType.StopOnFailure )
					{
						return null;
					}
					if ( result.Success && Data.effectCascadeType == AbilityCascadeType.StopOnSuccess )
					{
						return null;
					}
				}
			}
			return null;
		}

		/// <summary>Plays one effect of the ability when its condition holds.</summary>
		public static ActivationResult ActivateWithFx( ref SActivationContext context, SCardAbility ability, int effectIndex, bool fromSecondaryEffect )
		{
			var effectData = ability.Data.effects[effectIndex];
			if ( effectData == null || effectData.Effect == null )
			{
				return new ActivationResult( ActivationResultType.NoTargets, null );
			}
			// The secondary effect skips both this condition and the redirect below.
			if ( !fromSecondaryEffect && !effectData.EvaluateConditionEval( ref context ) )
			{
				return new ActivationResult( ActivationResultType.Fizzled, null );
			}
			// Without a secondary effect, the primary one plays.
			var effect = fromSecondaryEffect && effectData.SecondaryEffect != null ? effectData.SecondaryEffect : effectData.Effect;
			var effectContext = context; // the effect's flags may redirect it to another entity than the ability's target
			if ( !fromSecondaryEffect && effectData.effectTargetFlags.HasRedirectFlag )
			{
				if ( !ability.EffectCanTarget( context, effectIndex, false, effectData.effectTargetFlags, effectData.effectTargetTags, effectData.EffectTargetMaxRange, out ISEntity target ) )
				{
					return new ActivationResult( ActivationResultType.CantTarget, null );
				}
				effectContext.targets = new ACTargets( target );
				effectContext.relation = context.sgame.GetRelation( context.sactor, target );
			}
			var result = effect.Activate0( ref effectContext, ability, effectIndex );
			// Only the value store is carried back, so later effects and the side effect read what
			// this effect wrote.
			context.ValueStore = effectContext.ValueStore;
			// The side effect is evaluated on the caller's context, not the redirected one.
			effectData.TryEvaluateSideEffect( ref context );
			return result;
		}

		/// <summary>
		/// The ability may be activated as far as the board goes: in the game that is shown, only once the creature stands
		/// on the board (its summoning shown); a simulation is never held back.
		/// </summary>
		public static bool CheckActivateAbilityPresentationBlocked( SGame sgame, SCreature screature, SPlayer splayer, SCardAbility ability )
		{
			// Outside the presented game, or with no game controller, nothing is held back.
			if ( !sgame.IsPresentation || !GameController.IsInstantiated )
			{
				return true;
			}
			return GameController.Instance.TryGetObject<Creature>( screature.Iid ) != null;
		}

		/// <summary>Readies an effect between two entities so that its contact and release times are known before it plays; null if it cannot play.</summary>
		public static FxRoot PrepareFx( ISEntity source, ISEntity target, FxRoot fx )
		{
			// A null effect is logged, and null is returned for it too.
			if ( fx == null || !fx.Initialize( new FxParams( new FxEntity( source.Iid ), new FxEntity( target.Iid ) ) ) )
			{
				XDebug.LogWarning( "PrepareFx: {0} cannot play from {1} to {2}", fx, source, target );
				return null;
			}
			return fx;
		}

		/// <summary>Plays a prepared effect between the board objects of the two IIDs (as they stand when it plays).</summary>
		public static void ResolveAndStartFx( FxRoot fx, IID sourceIid, IID targetIid, string debugName )
		{
			// A start that fails is only logged; the caller is not told.
			if ( fx == null || !fx.StartFx( new FxParams( new FxEntity( sourceIid ), new FxEntity( targetIid ) ) ) )
			{
				XDebug.LogWarning( "ResolveAndStartFx: {0} did not start", debugName );
			}
		}

		public SCardAbility Clone()
		{
			// Shallow: the values array and the cost object are shared with the original, so
			// changing either in place changes both.
			return (SCardAbility)MemberwiseClone();
		}

		/// <summary>
		/// cardGuid, values, cost and revealedStealth stay out of the sum. Print adds the same
		/// values in the same order.
		/// </summary>
		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			crc = CRC32.Add( abilityGuid, crc );
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				crc = CRC32.Add( iid.value, crc );
				crc = CRC32.Add( source.value, crc );
			}
			crc = CRC32.Add( (uint)flags, crc );
			crc = CRC32.Add( (uint)usedOnTurn, crc );
			return crc;
		}

		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			strb.AppendFormat( "ability: {0} [{1:x}]\n", Name, crc = CRC32.Add( abilityGuid, crc ) );
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				strb.AppendFormat( "iid: {0} [{1:x}]\n", iid, crc = CRC32.Add( iid.value, crc ) );
				strb.AppendFormat( "source: {0} [{1:x}]\n", source, crc = CRC32.Add( source.value, crc ) );
			}
			strb.AppendFormat( "flags: {0} [{1:x}]\n", flags, crc = CRC32.Add( (uint)flags, crc ) );
			strb.AppendFormat( "usedOnTurn: {0} [{1:x}]\n", usedOnTurn, crc = CRC32.Add( (uint)usedOnTurn, crc ) );
			return crc;
		}

		public override string ToString()
		{
			return string.Format( "SCardAbility({0}[{1}])@{2}", Name, abilityGuid, iid );
		}
	}
}
