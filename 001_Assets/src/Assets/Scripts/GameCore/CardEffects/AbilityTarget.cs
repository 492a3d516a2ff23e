/*
 * Routes adding or removing an ability to the method of the target's concrete type, tried as
 * creature, lane enchantment, player modifier, player, then card. The first four take the
 * activation context directly. A card instead gets its own context built from the activation
 * context and the card, and it is told of the change only when the add or remove reports success.
 * Any other target logs a warning and returns false, so callers see an unhandled kind as a failed
 * change.
 */
namespace BrisaTec.Ccg
{
	/// <summary>Adds an ability to, or removes one from, whatever kind of entity an effect targets.</summary>
	static class AbilityTarget
	{
		public static bool Add( ISEntity target, ref SActivationContext context, SCardAbility ability )
		{
			switch ( target )
			{
				case SCreature creature: return creature.AddAbility( ref context, ability );
				case SLaneEnchantment enchantment: return enchantment.AddAbility( ref context, ability );
				case SPlayerModifier playerModifier: return playerModifier.AddAbility( ref context, ability );
				case SPlayer player: return player.AddAbility( ref context, ability );
				case SCard card:
				{
					// The same context instance is handed to both the add and
					// OnAddOrRemoveAbilities.
					var abilityContext = new AddOrRemoveAbilityContext( ref context, card );
					if ( !card.AddAbility( ability, ref abilityContext ) )
					{
						return false;
					}
					card.OnAddOrRemoveAbilities( ref abilityContext );
					return true;
				}
				default:
					XDebug.LogWarning( "AbilityTarget.Add: unhandled target {0}", target );
					return false;
			}
		}

		public static bool Remove( ISEntity target, ref SActivationContext context, CardAbilityData abilityData )
		{
			switch ( target )
			{
				// Removal by ability data passes IID.Invalid as the third argument for every
				// target kind.
				case SCreature creature: return creature.RemoveAbility( ref context, abilityData, IID.Invalid );
				case SLaneEnchantment enchantment: return enchantment.RemoveAbility( ref context, abilityData, IID.Invalid );
				case SPlayerModifier playerModifier: return playerModifier.RemoveAbility( ref context, abilityData, IID.Invalid );
				case SPlayer player: return player.RemoveAbility( ref context, abilityData, IID.Invalid );
				case SCard card:
				{
					var abilityContext = new AddOrRemoveAbilityContext( ref context, card );
					if ( !card.RemoveAbility( abilityData, IID.Invalid, ref abilityContext ) )
					{
						return false;
					}
					card.OnAddOrRemoveAbilities( ref abilityContext );
					return true;
				}
				default:
					XDebug.LogWarning( "AbilityTarget.Remove: unhandled target {0}", target );
					return false;
			}
		}
	}
}
