/*
 * Changes the Energy of an SRelic target by adding the effect amount or replacing the value with
 * it, then clamps the outcome at zero.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The energy of the target path or power changes by the ability's value, or is set to it.</summary>
	class EnergyModifyEffect : CardEffect
	{
		public enum ModifyType
		{
			Add,
			Set,
		}

		readonly ModifyType modifyType;

		public EnergyModifyEffect( ModifyType modifyType )
		{
			this.modifyType = modifyType;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | new TargetFlagSet( TargetFlag.Path, TargetFlag.Power );

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			var relic = context.STarget as SRelic;
			if ( relic == null )
			{
				result.NoTargets = true;
				return result;
			}
			int amount = EffectAmount.Of( ref context, ability, effectIndex );
			// Negative amounts lower energy: 3 with an Add of -5 gives -2, which the clamp below
			// raises to 0, and a Set of -1 also ends at 0.
			relic.Energy = modifyType == ModifyType.Set ? amount : relic.Energy + amount;
			if ( relic.Energy < 0 )
			{
				relic.Energy = 0;
			}
			result.Success = true;
			return result;
		}
	}
}
