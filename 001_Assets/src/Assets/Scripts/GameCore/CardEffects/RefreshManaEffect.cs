using System;

namespace BrisaTec.Ccg
{
	/// <summary>The target player's mana is back to its gems, as at the start of a turn.</summary>
	class RefreshManaEffect : CardEffect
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
			Array.Copy( player.manaGems, player.mana, player.mana.Length );
			result.Success = true;
			return result;
		}
	}
}
