namespace BrisaTec.Ccg
{
	/// <summary>The target player draws the ability's number of cards (one when it gives none) and shows them to every player.</summary>
	class DrawCardAndRevealEffect : CardEffect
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
				card.RevealCardFaceAll( context.sgame );
			}
			result.Success = true;
			return result;
		}
	}
}
