/*
 * Removes the effect's secondary ability from the target through AbilityTarget.Remove. A missing
 * ability or a null target gives NoTargets. A false from Remove marks the activation as fizzled
 * rather than failed.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The target loses the effect's secondary ability (from whatever source).</summary>
	class RemoveAbilityEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Any;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			var abilityData = ability.Data.effects[effectIndex].SecondaryAbility;
			// NullSEntity.Instance counts as no target, as null does.
			if ( abilityData == null || context.STarget == null || context.STarget == NullSEntity.Instance )
			{
				result.NoTargets = true;
				return result;
			}
			if ( !AbilityTarget.Remove( context.STarget, ref context, abilityData ) )
			{
				result.Fizzled = true;
				return result;
			}
			result.Success = true;
			return result;
		}
	}
}
