using System;

namespace BrisaTec.Ccg
{
	/// <summary>The target player's mana pool refills by its number of gems of the actor's colour (up to its full pool).</summary>
	class RefreshManaColoredEffect : CardEffect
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
			int colour = (int)ManaColour.Of( context.sactor );
			int clear = (int)ManaType.Clear;
			player.mana[clear] = Math.Min( player.manaGems[clear], player.mana[clear] + player.manaGems[colour] );
			result.Success = true;
			return result;
		}
	}
}
