using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>What the board shows of an entity's abilities: the keywords the local player may see, and the effects of abilities whose condition starts or stops holding.</summary>
	public static class CardAbilities
	{
		/// <summary>The keyword flags of the live abilities that are revealed to the local player.</summary>
		public static CardEffectFlagSet VisibleCardEffectFlags( SAbilities abilities, CardData cardData )
		{
			var flags = CardEffectFlagSet.None;
			if ( abilities == null )
			{
				return flags;
			}
			foreach ( var ability in abilities.GetAbilities( cardData ) )
			{
				if ( ability.IsAlive && ability.Data != null && Player.IsAbilityRevealedToLocalPlayer( ability ) )
				{
					flags |= ability.Data.effectFlags;
				}
			}
			return flags;
		}

		/// <summary>The keyword flags in force (less those suppressed) that the local player may see.</summary>
		public static CardEffectFlagSet ActiveAndVisibleCardEffectFlags( CardData cardData, SAbilities abilities )
		{
			if ( abilities == null )
			{
				return CardEffectFlagSet.None;
			}
			var active = abilities.GetEffectFlags( cardData );
			var visible = VisibleCardEffectFlags( abilities, cardData );
			return new CardEffectFlagSet { bits = active.bits & visible.bits };
		}

		/// <summary>Plays on the entity the effect of each ability whose condition began (added) or ceased to hold.</summary>
		public static void TryPlayConditionEvalAbilitiesFx( HashSet<GUID> abilityGuids, Entity entity, bool added )
		{
			if ( abilityGuids == null || entity == null )
			{
				return;
			}
			foreach ( var guid in abilityGuids )
			{
				var data = CardAbilityDatabase.Instance.GetCardAbilityData( guid );
				string fx = data == null ? null : added ? data.ConditionEvalFxAdd : data.ConditionEvalFxRemove;
				if ( !string.IsNullOrEmpty( fx ) )
				{
					FxRoot.PlayFromResource( fx, new FxParams( new FxEntity( entity ), new FxEntity( entity ) ) );
				}
			}
		}
	}
}
