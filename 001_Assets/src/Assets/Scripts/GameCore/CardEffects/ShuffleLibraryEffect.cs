/*
 * Shuffles the target player's library with the game's own random generator, so the order follows
 * the game's random state; no player gives NoTargets.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The target player's library is shuffled.</summary>
	class ShuffleLibraryEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			if ( player == null )
			{
				result.NoTargets = true;
				return result;
			}
			player.library.Shuffle( context.sgame.rng );
			result.Success = true;
			return result;
		}
	}
}
