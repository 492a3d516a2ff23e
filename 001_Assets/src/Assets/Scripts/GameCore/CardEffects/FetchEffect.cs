/*
 * Moves a library card target into its player's hand. The library entry is found by iid, removed,
 * and rebuilt as an SCard that keeps its flags, burn state and reveal bits. The card is then added
 * to the hand and AddCardToHand abilities are triggered on it.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The target card of a library goes to its player's hand.</summary>
	class FetchEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Owner | TargetFlagPreset.CardsInLibrary;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var libCard = context.STarget as SLibCardEntity;
			int playerIndex = libCard != null ? libCard.GetPlayerIdx( sgame ) : -1;
			if ( libCard == null || !sgame.IsValidPlayerIndex( playerIndex ) )
			{
				result.NoTargets = true;
				return result;
			}
			SPlayer player = sgame.GetPlayer( playerIndex );
			// The library is searched by iid; if no entry with that iid remains, the effect
			// fizzles instead of reporting an error.
			int index = player.library.FindIndex( card => card.iid == libCard.Iid );
			if ( index < 0 )
			{
				result.Fizzled = true;
				return result;
			}
			SLibCard fetched = player.library[index];
			player.library.RemoveAt( index );
			var scard = new SCard( sgame, fetched.iid, fetched.Guid, playerIndex, fetched.Flags, false, true );
			scard.BurnState = fetched.BurnState;
			scard.revealed |= fetched.revealed;
			player.AddCardToHand( scard );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, scard, Trigger.AddCardToHand, NullSEntity.Instance ) );
			result.Success = true;
			return result;
		}
	}
}
