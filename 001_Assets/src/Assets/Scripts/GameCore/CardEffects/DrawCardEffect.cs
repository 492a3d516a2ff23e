namespace BrisaTec.Ccg
{
	/// <summary>The target player draws the ability's number of cards (one when the ability gives none).</summary>
	class DrawCardEffect : CardEffect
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
			int count = EffectAmount.Of( ref context, ability, effectIndex );
			if ( count <= 0 )
			{
				count = 1;
			}
			for ( int i = 0; i < count; i++ )
			{
				var card = player.DrawCard();
				if ( card == null )
				{
					result.Fizzled = true;
					break;
				}
				OnDrawn( ref context, card );
			}
			result.Success = true;
			return result;
		}

		/// <summary>What happens to each card drawn (nothing more here).</summary>
		protected virtual void OnDrawn( ref SActivationContext context, SCard card )
		{
		}
	}
}
