namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target player draws the ability's number of cards, then shuffles as many cards of the hand back into the
	/// library (a decision, DrawCardAndShufflePhaseState); the library variant shuffles the library before the draw.
	/// </summary>
	public class DrawCardAndShuffleEffect : CardEffect
	{
		readonly bool shuffleLibrary;

		public DrawCardAndShuffleEffect( bool break0CostMana )
		{
			shuffleLibrary = break0CostMana;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer target = EffectAmount.PlayerOf( ref context );
			if ( target == null )
			{
				result.NoTargets = true;
				return result;
			}
			int count = System.Math.Max( 1, EffectAmount.Of( ref context, ability, effectIndex ) );
			if ( shuffleLibrary )
			{
				target.library.Shuffle( sgame.rng );
			}
			int drawn = 0;
			for ( int i = 0; i < count && target.DrawCard() != null; i++ )
			{
				drawn++;
			}
			int back = System.Math.Min( count, target.HandCount );
			if ( back > 0 )
			{
				sgame.PushPhaseState( new DrawCardAndShufflePhaseState( sgame.GenerateIID(), target, target, back, back, drawn ) );
			}
			result.Success = true;
			return result;
		}
	}
}
