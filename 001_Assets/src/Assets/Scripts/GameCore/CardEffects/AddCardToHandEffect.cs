/*
 * Creates a generated card from the GUID that the ability's value at effectIndex yields, puts it
 * in the hand of the player EffectAmount.PlayerOf picks from the context, and fires the
 * AddCardToHand trigger with the new card as actor.
 */
namespace BrisaTec.Ccg
{
	/// <summary>A new card (the ability's value names it) goes to the target player's hand.</summary>
	class AddCardToHandEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			var values = ability.Values;
			// No player or no value at effectIndex counts as no targets, whereas an unknown GUID
			// below is an error.
			if ( player == null || effectIndex >= values.Length || values[effectIndex] == null )
			{
				result.NoTargets = true;
				return result;
			}
			GUID cardGuid = values[effectIndex].EvaluateGuid( ref context );
			if ( CardDatabase.Instance.GetCardData( cardGuid, "AddCardToHandEffect" ) == null )
			{
				result.SetError( "AddCardToHandEffect: unknown card " + cardGuid );
				return result;
			}
			var card = new SCard( sgame, cardGuid, player.Index, CardFlags.Generated, false, true );
			// Triggers fire only when the card goes into the hand, yet the effect reports success
			// either way.
			if ( player.AddCardToHand( card ) )
			{
				SAbilities.TriggerAbilities( new SActivationContext( sgame, card, Trigger.AddCardToHand, NullSEntity.Instance ) );
			}
			result.Success = true;
			return result;
		}
	}
}
