/*
 * Changes the durability damage of a player modifier target. Repair lowers its stored damage.
 * Otherwise DealDamage adds to it, and a true return hands the modifier to
 * GameSimulator.DestroyPlayerModifier.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The target artifact loses durability (and breaks at none), or has it repaired.</summary>
	class DamageArtifactEffect : CardEffect
	{
		readonly bool repair;

		public DamageArtifactEffect( bool repair )
		{
			this.repair = repair;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | TargetFlag.PlayerModifier;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			var artifact = context.STarget as SPlayerModifier;
			if ( artifact == null )
			{
				result.NoTargets = true;
				return result;
			}
			int amount = EffectAmount.Of( ref context, ability, effectIndex );
			if ( repair )
			{
				// Repair floors both the amount and the result at zero: damage 3 repaired by 5
				// gives 0, and a negative amount repairs nothing.
				artifact.damage = Math.Max( 0, artifact.damage - Math.Max( 0, amount ) );
			}
			else if ( artifact.DealDamage( amount ) )
			{
				string error = GameSimulator.DestroyPlayerModifier( context.sgame, artifact );
				if ( error != null )
				{
					result.SetError( error );
					return result;
				}
				result.Destroyed = true;
			}
			result.Success = true;
			return result;
		}
	}
}
