namespace BrisaTec.Ccg
{
	/// <summary>The target player's mana of the actor's colour is back to its gems.</summary>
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
			player.mana[colour] = player.manaGems[colour];
			result.Success = true;
			return result;
		}
	}
}
