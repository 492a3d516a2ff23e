/*
 * Takes up to the effect's amount of cards off the top of the target player's library and sends
 * each to that player's graveyard, stopping early when the library runs out.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The top cards of the target player's library go to its graveyard.</summary>
	class MillEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			if ( player == null )
			{
				result.NoTargets = true;
				return result;
			}
			int count = EffectAmount.Of( ref context, ability, effectIndex );
			for ( int i = 0; i < count; i++ )
			{
				SLibCard libCard;
				if ( !player.library.DrawCard( out libCard ) )
				{
					// An empty library ends the loop early, and the effect still succeeds.
					break;
				}
				// The graveyard card keeps the library card's iid, GUID and flags, and takes its
				// burn state just below.
				var card = new SCard( sgame, libCard.iid, libCard.Guid, player.Index, libCard.Flags, true, true );
				card.BurnState = libCard.BurnState;
				player.SendCardToGraveyard( sgame, card );
			}
			// This is a success even when no card moved, whether the amount was zero or the
			// library was empty.
			result.Success = true;
			return result;
		}
	}
}
