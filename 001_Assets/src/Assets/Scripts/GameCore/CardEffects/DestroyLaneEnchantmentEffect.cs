/*
 * Removes a living lane enchantment through GameSimulator.DestroyEnchantment, passing the
 * constructor's retire flag straight through so the simulator picks where the card goes. A missing
 * or dead enchantment is reported as no target, and a simulator error is copied into the result.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The target lane enchantment is destroyed (to its owner's graveyard) or retired (banished).</summary>
	class DestroyLaneEnchantmentEffect : CardEffect
	{
		readonly bool retire;

		public DestroyLaneEnchantmentEffect( bool retire )
		{
			this.retire = retire;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | TargetFlag.LaneEnchantment;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			var enchantment = context.STarget as SLaneEnchantment;
			if ( enchantment == null || !enchantment.IsAlive )
			{
				result.NoTargets = true;
				return result;
			}
			// Only a null error marks the enchantment destroyed and the activation successful.
			string error = GameSimulator.DestroyEnchantment( context.sgame, enchantment, retire );
			if ( error != null )
			{
				result.SetError( error );
				return result;
			}
			result.Destroyed = true;
			result.Success = true;
			return result;
		}
	}
}
