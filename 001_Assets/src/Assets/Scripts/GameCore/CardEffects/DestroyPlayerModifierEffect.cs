/*
 * Destroys a player modifier target through GameSimulator.DestroyPlayerModifier. Any target that
 * is not an SPlayerModifier gives no target, and a non-null error string from the simulator
 * becomes the result's error.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The target artifact or brand is destroyed (or sacrificed by its controller).</summary>
	class DestroyPlayerModifierEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | new TargetFlagSet( TargetFlag.PlayerModifier, TargetFlag.Brand );

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			// No alive or in-play check is made here, so any SPlayerModifier target is handed
			// straight to the simulator.
			var playerModifier = context.STarget as SPlayerModifier;
			if ( playerModifier == null )
			{
				result.NoTargets = true;
				return result;
			}
			string error = GameSimulator.DestroyPlayerModifier( context.sgame, playerModifier );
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
