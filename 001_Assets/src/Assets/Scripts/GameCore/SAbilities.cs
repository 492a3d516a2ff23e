/*
 * Holds an entity's working list of abilities and answers rule queries over it, such as effect
 * flags, cached effect values, trigger lookups and target counts. The list is built lazily from
 * the printed card the first time a method is given a CardData. Each change goes through a method
 * taking a ref AddOrRemoveAbilityContext, which records the guids added, removed, suppressed or
 * reinstated. TryScheduleOnAbilitiesChanged then reads the condition-eval sets of that context to
 * queue a re-check. Static helpers fire triggers through SGame and hand sourced suppression or
 * removal to the concrete entity type. Checksum and Print fold the list into a CRC so that game
 * states can be compared.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The abilities of an entity's card: the card's own ones plus those granted to it, each an SCardAbility. Once the list
	/// has changed from the printed card's (an ability granted, removed or silenced) it is kept in abilitiesOverride.
	/// The methods that take a CardData read the printed abilities of that card while the list is not overridden.
	/// </summary>
	[Serializable]
	public class SAbilities
	{
		/// <summary>
		/// Null means no list yet; an empty list is a real state in which the entity has no
		/// abilities, and it hashes differently from null.
		/// </summary>
		[OmitIfDefault]
		public List<SCardAbility> abilitiesOverride;

		public SAbilities()
		{
		}

		public bool HasOverride => abilitiesOverride != null;

		/// <summary>
		/// Counts only the built list: a card whose printed abilities were never copied reports 0
		/// here even though GetAbilities(cardData) would return them.
		/// </summary>
		public int Length => abilitiesOverride != null ? abilitiesOverride.Count : 0;

		/// <summary>
		/// Throws while the list is null, so callers should check IsValidIdx or HasOverride first.
		/// </summary>
		public SCardAbility this[int index] => abilitiesOverride[index];

		public bool IsValidIdx( int index ) => index >= 0 && index < Length;

		/// <summary>
		/// The card's abilities: the list once it has been made, else the printed abilities of the card (copied into the
		/// list the first time, since they change as the game goes: revealed, silenced, ...).
		/// </summary>
		public SCardAbility[] GetAbilities( CardData cardData = null )
		{
			// The copy is made only when a card is given and it has abilities; otherwise the list
			// stays null and an empty array is returned.
			if ( abilitiesOverride == null && cardData != null && cardData.Abilities.Length > 0 )
			{
				abilitiesOverride = new List<SCardAbility>( cardData.Abilities.Length );
				foreach ( var printed in cardData.Abilities )
				{
					// Each printed ability is cloned, so later changes such as silencing never
					// touch the shared card data.
					abilitiesOverride.Add( printed.Clone() );
				}
			}
			// Returns a fresh array, so callers may loop over it while abilities are added or
			// removed; the SCardAbility objects themselves are shared with the list.
			return abilitiesOverride != null ? abilitiesOverride.ToArray() : new SCardAbility[0];
		}

		List<SCardAbility> getOrCreateOverride( CardData cardData )
		{
			if ( abilitiesOverride == null )
			{
				// GetAbilities may already have set abilitiesOverride; this wraps its array in a
				// new list with the same elements, or an empty list when there is nothing to copy.
				abilitiesOverride = new List<SCardAbility>( GetAbilities( cardData ) );
			}
			return abilitiesOverride;
		}

		public SAbilities Clone()
		{
			var clone = new SAbilities();
			if ( abilitiesOverride != null )
			{
				// A deep copy: every ability is cloned, so a simulated game can change its
				// abilities without affecting the source entity.
				clone.abilitiesOverride = new List<SCardAbility>( abilitiesOverride.Count );
				foreach ( var ability in abilitiesOverride )
				{
					clone.abilitiesOverride.Add( ability.Clone() );
				}
			}
			return clone;
		}

		/// <summary>Takes the abilities of another list (e.g. the presentation catching up with the simulation).</summary>
		public void Overwrite( SAbilities source )
		{
			// Goes through Clone, so this list never shares ability objects with the source; a
			// null source clears the list back to the printed card.
			abilitiesOverride = source != null ? source.Clone().abilitiesOverride : null;
		}

		public void Add( SCardAbility ability )
		{
			// Passes no card, so if no list exists yet it starts empty, and from then on
			// GetAbilities returns this list rather than the printed abilities.
			getOrCreateOverride( null ).Add( ability );
		}

		public bool IsActiveAbility( CardData cardData, SCardAbility ability )
		{
			// Dead abilities and abilities no longer in the list both count as inactive.
			return ability != null && ability.IsAlive && Array.IndexOf( GetAbilities( cardData ), ability ) >= 0;
		}

		/// <summary>
		/// The returned index refers to the GetAbilities order, which is the index that
		/// TriggerAbility expects; -1 means no such guid.
		/// </summary>
		public int GetFirstAbilityWithGuid( CardData cardData, GUID abilityGuid )
		{
			var abilities = GetAbilities( cardData );
			for ( int i = 0; i < abilities.Length; i++ )
			{
				if ( abilities[i].Guid == abilityGuid )
				{
					return i;
				}
			}
			return -1;
		}

		public SCardAbility[] GetAbilitiesForTrigger( CardData cardData, Trigger trigger )
		{
			var found = new List<SCardAbility>();
			foreach ( var ability in GetAbilities( cardData ) )
			{
				if ( ability.IsAlive && ability.IsTriggered( trigger ) )
				{
					found.Add( ability );
				}
			}
			return found.ToArray();
		}

		public bool HasTag( CardData cardData, string tag )
		{
			foreach ( var ability in GetAbilities( cardData ) )
			{
				if ( ability.IsAlive && ability.Data != null && ability.Data.abilityTags != null && ability.Data.abilityTags.Contains( tag ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The keyword flags of the live abilities, less those an ability suppresses.</summary>
		public CardEffectFlagSet GetEffectFlags( CardData cardData )
		{
			var flags = CardEffectFlagSet.None;
			var suppressed = CardEffectFlagSet.None;
			foreach ( var ability in GetAbilities( cardData ) )
			{
				if ( ability.IsAlive && ability.Data != null )
				{
					flags |= ability.Data.effectFlags;
					suppressed |= ability.Data.suppressedEffectFlags;
				}
			}
			// Suppression applies whichever ability grants the flag. Example: A gives {X,Y} and B
			// suppresses {Y}, so the result is {X}. Dead abilities neither grant nor suppress.
			return new CardEffectFlagSet { bits = flags.bits & ~suppressed.bits };
		}

		/// <summary>
		/// Unlike the other queries, this one includes dead abilities.
		/// </summary>
		public SCardAbility.Flags GetAbilityFlags( CardData cardData )
		{
			var flags = SCardAbility.Flags.None;
			foreach ( var ability in GetAbilities( cardData ) )
			{
				flags |= ability.flags;
			}
			return flags;
		}

		/// <summary>
		/// The value that the live abilities give to one effect cache (attack bonus, damage reduction, ...), summed or
		/// taken as the largest or smallest as the effect says.
		/// </summary>
		public int GetCachedValue( CardData cardData, CardEffect.EffectCache cacheIndex )
		{
			// Returns 0 when no live effect uses this cache.
			int value = 0;
			bool first = true;
			foreach ( var ability in GetAbilities( cardData ) )
			{
				if ( !ability.IsAlive || ability.Data == null )
				{
					continue;
				}
				for ( int i = 0; i < ability.Data.effects.Length; i++ )
				{
					var effectData = ability.Data.effects[i];
					if ( effectData == null || effectData.Effect == null || effectData.Effect.CacheIndex != cacheIndex )
					{
						continue;
					}
					int effectValue = effectData.effectValue;
					switch ( effectData.Effect.CacheOperation )
					{
						case CardEffect.EffectCacheOperation.Max:
							// The first matching value is taken as it is, so Max and Min are never
							// compared with the starting 0. Example: Min over 3 then 1 gives 1,
							// not 0.
							value = first ? effectValue : Math.Max( value, effectValue );
							break;
						case CardEffect.EffectCacheOperation.Min:
							value = first ? effectValue : Math.Min( value, effectValue );
							break;
						default:
							// Any other operation sums. Example: 2 then 5 gives 7; with Max the
							// same values give 5.
							value += effectValue;
							break;
					}
					// first is shared across all abilities and effects, so the value is seeded
					// only once.
					first = false;
				}
			}
			return value;
		}

		public bool AddAbility( CardData cardData, SCardAbility ability, ref AddOrRemoveAbilityContext context )
		{
			if ( !XDebug.Verify( ability != null && ability.Data != null ) )
			{
				return false;
			}
			// Ensures the printed abilities are copied in before the granted one is appended.
			var list = getOrCreateOverride( cardData );
			var flags = ability.Data.abilityFlags;
			if ( (flags & CardAbilityData.Flags.Nonstacking) != 0 || (flags & CardAbilityData.Flags.StackExtendExpiry) != 0 )
			{
				var existing = list.Find( a => a.Guid == ability.Guid );
				if ( existing != null )
				{
					// For a non-stacking ability the existing copy only takes the Expiring flags
					// of the new one. No second entry is made and false is returned.
					existing.flags |= ability.flags & SCardAbility.Flags.Expiring;
					return false;
				}
			}
			// A second grant from the same source is refused, while the same ability from another
			// source still stacks.
			if ( (flags & CardAbilityData.Flags.NonstackingIfSameSource) != 0 && list.Exists( a => a.Guid == ability.Guid && a.Source == ability.Source ) )
			{
				return false;
			}
			list.Add( ability );
			if ( ability.Data.conditionEval != null )
			{
				// Records the guid so that TryScheduleOnAbilitiesChanged can queue a condition
				// re-check.
				getOrCreate( ref context.AddedConditionEvalAbilities ).Add( ability.Guid );
			}
			return true;
		}

		/// <summary>Removes the first ability of that data (and that source, when one is given).</summary>
		public bool RemoveAbility( CardData cardData, CardAbilityData abilityData, IID sourceIid, ref AddOrRemoveAbilityContext context )
		{
			var list = getOrCreateOverride( cardData );
			// An invalid sourceIid matches any source; only the first match is removed.
			int index = list.FindIndex( a => a.Guid == abilityData.guid && (!sourceIid.IsValid || a.Source == sourceIid) );
			if ( index < 0 )
			{
				return false;
			}
			if ( list[index].Data != null && list[index].Data.conditionEval != null )
			{
				getOrCreate( ref context.RemovedConditionEvalAbilities ).Add( list[index].Guid );
			}
			list.RemoveAt( index );
			return true;
		}

		/// <summary>Removes that very ability (the reference is cleared once it is gone).</summary>
		public bool RemoveAbility( CardData cardData, ref SCardAbility ability, ref AddOrRemoveAbilityContext context )
		{
			var list = getOrCreateOverride( cardData );
			var target = ability;
			// The exact instance is tried first; if it is absent, a copy with the same guid and
			// source is accepted, for example one reached through a cloned game.
			int index = list.FindIndex( a => ReferenceEquals( a, target ) );
			if ( index < 0 && target != null )
			{
				index = list.FindIndex( a => a.Guid == target.Guid && a.Source == target.Source );
			}
			if ( index < 0 )
			{
				return false;
			}
			if ( list[index].Data != null && list[index].Data.conditionEval != null )
			{
				getOrCreate( ref context.RemovedConditionEvalAbilities ).Add( list[index].Guid );
			}
			list.RemoveAt( index );
			// Clearing the caller's reference stops it from removing or using the same ability
			// again.
			ability = null;
			return true;
		}

		/// <summary>Removes the ability if it is there; no error when it is not.</summary>
		public bool RemoveAbilitySoft( CardData cardData, CardAbilityData abilityData, IID sourceIid, ref AddOrRemoveAbilityContext context )
		{
			// A null ability data returns false before any list is built.
			return abilityData != null && RemoveAbility( cardData, abilityData, sourceIid, ref context );
		}

		/// <summary>Removes the abilities whose expiry flags meet the mask (and whose source is the given one, unless NullSEntity).</summary>
		public bool RemoveExpiredAbilities( SCardAbility.Flags mask, ISEntity source, ref AddOrRemoveAbilityContext context )
		{
			if ( abilitiesOverride == null )
			{
				return false;
			}
			// A null source or NullSEntity removes matches from every source; otherwise source.Iid
			// must match.
			bool anySource = source == null || source == NullSEntity.Instance;
			// The set is created in the context even when nothing is removed.
			var removedEval = getOrCreate( ref context.RemovedConditionEvalAbilities );
			int removed = abilitiesOverride.RemoveAll( a =>
			{
				// A match needs only one bit shared with the mask, not all of them.
				bool match = (a.flags & mask) != 0 && (anySource || a.Source == source.Iid);
				if ( match && a.Data != null && a.Data.conditionEval != null )
				{
					removedEval.Add( a.Guid );
				}
				return match;
			} );
			return removed > 0;
		}

		/// <summary>Removes the abilities that only last while out of play is not allowed (those granted in play).</summary>
		public bool RemoveInPlayAbilities( ref AddOrRemoveAbilityContext context )
		{
			if ( abilitiesOverride == null )
			{
				return false;
			}
			// Abilities granted during play are dropped unless they were flagged to persist out of
			// play; base abilities always stay.
			int removed = abilitiesOverride.RemoveAll( a => (a.flags & SCardAbility.Flags.NonBaseAbility) != 0 && (a.flags & SCardAbility.Flags.PersistOutOfPlay) == 0 );
			return removed > 0;
		}

		public bool AddMovingIntoRangeAbilities( ref AddOrRemoveAbilityContext context )
		{
			return false;
		}

		static HashSet<GUID> getOrCreate( ref HashSet<GUID> set )
		{
			// Taking the field by ref lets the new set be stored back in the caller's context.
			return set ?? (set = new HashSet<GUID>());
		}

		bool forSourced( IID source, HashSet<GUID> abilityGuids, Action<SCardAbility> action, ref AddOrRemoveAbilityContext context )
		{
			bool any = false;
			if ( abilitiesOverride != null )
			{
				foreach ( var ability in abilitiesOverride )
				{
					// A null guid set means every ability from that source.
					if ( ability.Source == source && (abilityGuids == null || abilityGuids.Contains( ability.Guid )) )
					{
						action( ability );
						any = true;
					}
				}
			}
			return any;
		}

		public bool SuppressSourcedAbilities( ISEntity owner, IID source, HashSet<GUID> abilityGuids, ref AddOrRemoveAbilityContext context )
		{
			// The set is created in the context even when no ability matches.
			var suppressed = getOrCreate( ref context.SuppressedSourceAbilities );
			// Suppressed abilities stay in the list, so UnsuppressSourcedAbilities can bring them
			// back, whereas RemoveSourcedAbilities drops them.
			return forSourced( source, abilityGuids, a => { a.IsSuppressed = true; suppressed.Add( a.Guid ); }, ref context );
		}

		public bool UnsuppressSourcedAbilities( ISEntity owner, IID source, HashSet<GUID> abilityGuids, ref AddOrRemoveAbilityContext context )
		{
			var reinstated = getOrCreate( ref context.ReinstatedSourceAbilities );
			return forSourced( source, abilityGuids, a => { a.IsSuppressed = false; reinstated.Add( a.Guid ); }, ref context );
		}

		public bool RemoveSourcedAbilities( ISEntity owner, IID source, HashSet<GUID> abilityGuids, ref AddOrRemoveAbilityContext context )
		{
			if ( abilitiesOverride == null )
			{
				return false;
			}
			var removed = getOrCreate( ref context.RemovedSourceAbilities );
			int count = abilitiesOverride.RemoveAll( a =>
			{
				bool match = a.Source == source && (abilityGuids == null || abilityGuids.Contains( a.Guid ));
				if ( match )
				{
					removed.Add( a.Guid );
				}
				return match;
			} );
			return count > 0;
		}

		/// <summary>Re-evaluates the abilities that hold while a condition does (PersistWhileEval): those whose condition fails go.</summary>
		public bool UpdateConditionalAbilities( ISEntity owner, ref AddOrRemoveAbilityContext context )
		{
			if ( abilitiesOverride == null )
			{
				return false;
			}
			// A lambda cannot use the ref parameter context, so the activation context is copied
			// to a local for the condition check.
			var activationContext = context.ActivationContext;
			// The abilities that fail are collected first and removed after, because the list
			// cannot change while FindAll runs over it.
			var gone = abilitiesOverride.FindAll( a => (a.flags & SCardAbility.Flags.PersistWhileEval) != 0 && a.Data != null
				&& !CardAbilityData.EvaluateConditionEval( a.Data.PersistWhileEval, ref activationContext ) );
			foreach ( var ability in gone )
			{
				abilitiesOverride.Remove( ability );
				getOrCreate( ref context.RemovedConditionEvalAbilities ).Add( ability.Guid );
			}
			return gone.Count > 0;
		}

		/// <summary>
		/// Activates one ability on the context (the player chose it, or it is the triggered one).
		/// remove tells that the ability is used up.
		/// </summary>
		public string TriggerAbility( CardData cardData, SActivationContext context, int abilityIndex, out bool remove )
		{
			// remove is set before any early return, so it is false on every error path.
			remove = false;
			var abilities = GetAbilities( cardData );
			if ( abilityIndex < 0 || abilityIndex >= abilities.Length )
			{
				return "invalid ability index " + abilityIndex;
			}
			var ability = abilities[abilityIndex];
			if ( !ability.IsAlive )
			{
				return "ability is not alive";
			}
			// Activate decides whether the ability is used up; its error text, or null, is passed
			// on.
			return ability.Activate( context, out remove );
		}

		/// <summary>
		/// Fires the context's triggers on the actor's abilities: each one that triggers on the target is executed or queued.
		/// </summary>
		public static string TriggerAbilities( SActivationContext context )
		{
			int count = 0;
			return TriggerAbilities( context, ref count );
		}

		public static string TriggerAbilities( SActivationContext context, ref int activeAbilityCount )
		{
			var actor = context.sactor;
			// An entity that is missing or stands for none has no triggers; this is not an error.
			if ( actor == null || actor == NullSEntity.Instance )
			{
				return null;
			}
			var abilities = actor.Abilities;
			if ( abilities == null )
			{
				return null;
			}
			// Loops over a snapshot of the abilities, so activations that grant or remove
			// abilities do not disturb the loop.
			foreach ( var ability in abilities.GetAbilities( actor.CardData ) )
			{
				if ( !ability.IsTriggeredOnTarget( context ) )
				{
					continue;
				}
				// A once-per-turn ability that was already used on this turn is skipped.
				if ( ability.OncePerTurn && ability.usedOnTurn == context.sgame.Turn )
				{
					continue;
				}
				// Counted before the activation, so an ability whose activation fails is still
				// counted.
				activeAbilityCount++;
				var error = context.sgame.ExecuteOrScheduleTriggeredActivation( context, ability );
				if ( error != null )
				{
					// The first error stops the loop, and later abilities do not fire.
					return error;
				}
			}
			return null;
		}

		public static SCardAbility GetFirstAbilityWithTrigger( ISEntity entity, Trigger trigger )
		{
			if ( entity == null || entity.Abilities == null )
			{
				return null;
			}
			var found = entity.Abilities.GetAbilitiesForTrigger( entity.CardData, trigger );
			// Takes the first live ability for the trigger, in list order.
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>The fewest and most targets that the entity's abilities for that trigger ask for.</summary>
		public static void GetTargetCounts( SGame sgame, ISEntity entity, Trigger trigger, SPlayer splayer, out int minTargets, out int maxTargets )
		{
			minTargets = 0;
			maxTargets = 0;
			var ability = GetFirstAbilityWithTrigger( entity, trigger );
			if ( ability == null || ability.Data == null )
			{
				return;
			}
			var context = new SActivationContext( sgame, entity, trigger, splayer );
			// An ability with no target expression asks for exactly one target. An entity with no
			// such ability gets 0 and 0.
			minTargets = ability.Data.TargetsMin != null ? (int)ability.Data.TargetsMin.Evaluate( ref context ) : 1;
			maxTargets = ability.Data.TargetsMax != null ? (int)ability.Data.TargetsMax.Evaluate( ref context ) : 1;
		}

		/// <summary>Queues a condition re-check of the entity's abilities when this change added or removed conditional ones.</summary>
		public static void TryScheduleOnAbilitiesChanged( ref AddOrRemoveAbilityContext context, ISEntity entity )
		{
			// Only condition-eval changes count; suppression, reinstatement and sourced removal do
			// not queue a re-check.
			bool changed = (context.AddedConditionEvalAbilities != null && context.AddedConditionEvalAbilities.Count > 0)
				|| (context.RemovedConditionEvalAbilities != null && context.RemovedConditionEvalAbilities.Count > 0);
			if ( changed )
			{
				context.ActivationContext.sgame.Schedule( TriggerQueueNode.Type.UpdateConditionalEvalAbilities, new SActivationContext( context.ActivationContext.sgame, entity ) );
			}
		}

		/// <summary>The queued suppression of the abilities that a source granted to the context's actor.</summary>
		public static void SuppressSourcedAbilities( ref SActivationContext context, IID source, HashSet<GUID> abilityGuids )
		{
			switch ( context.sactor )
			{
				case SCreature screature: screature.SuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				case SLaneEnchantment slaneEnchantment: slaneEnchantment.SuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				case SPlayerModifier splayerModifier: splayerModifier.SuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				case SPlayer splayer: splayer.SuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				// Any other actor type changes nothing and only logs a warning; the same applies
				// to the two helpers below.
				default: XDebug.LogWarning( "SuppressSourcedAbilities: unhandled actor {0}", context.sactor ); break;
			}
		}

		public static void UnsuppressSourcedAbilities( ref SActivationContext context, IID source, HashSet<GUID> abilityGuids )
		{
			switch ( context.sactor )
			{
				case SCreature screature: screature.UnsuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				case SLaneEnchantment slaneEnchantment: slaneEnchantment.UnsuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				case SPlayerModifier splayerModifier: splayerModifier.UnsuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				case SPlayer splayer: splayer.UnsuppressSourcedAbilities( ref context, source, abilityGuids ); break;
				default: XDebug.LogWarning( "UnsuppressSourcedAbilities: unhandled actor {0}", context.sactor ); break;
			}
		}

		public static void RemoveSourcedAbilities( ref SActivationContext context, IID source, HashSet<GUID> abilityGuids )
		{
			switch ( context.sactor )
			{
				case SCreature screature: screature.RemoveSourcedAbilities( ref context, source, abilityGuids ); break;
				case SLaneEnchantment slaneEnchantment: slaneEnchantment.RemoveSourcedAbilities( ref context, source, abilityGuids ); break;
				case SPlayerModifier splayerModifier: splayerModifier.RemoveSourcedAbilities( ref context, source, abilityGuids ); break;
				case SPlayer splayer: splayer.RemoveSourcedAbilities( ref context, source, abilityGuids ); break;
				default: XDebug.LogWarning( "RemoveSourcedAbilities: unhandled actor {0}", context.sactor ); break;
			}
		}

		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			if ( abilitiesOverride != null )
			{
				// The count comes first, so a null list, which adds nothing, and an empty list,
				// which adds 0, give different checksums.
				crc = CRC32.Add( abilitiesOverride.Count, crc );
				foreach ( var ability in abilitiesOverride )
				{
					crc = ability.Checksum( crc, checksumFlags );
				}
			}
			return crc;
		}

		public uint Print( System.Text.StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			if ( abilitiesOverride != null )
			{
				// Follows the same order as Checksum, so printed dumps can be matched with
				// checksum mismatches.
				strb.AppendFormat( "abilities: {0} [{1:x}]\n", abilitiesOverride.Count, crc = CRC32.Add( abilitiesOverride.Count, crc ) );
				foreach ( var ability in abilitiesOverride )
				{
					crc = ability.Print( strb, crc, checksumFlags );
				}
			}
			return crc;
		}
	}
}
