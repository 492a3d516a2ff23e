/*
 * Moves a card from its owner's hand or graveyard into the owner's library at the position chosen
 * in the constructor. It then removes the card's iid from the game's entity table when the table
 * holds it.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The target card (from a hand or a graveyard) goes into its owner's library: on top, at the bottom, or shuffled in.</summary>
	class InsertCardIntoLibrary : CardEffect
	{
		public enum LibraryTargetT
		{
			Top,
			Bottom,
			Shuffled,
		}

		readonly LibraryTargetT libraryTarget;

		public InsertCardIntoLibrary( LibraryTargetT libraryTarget )
		{
			this.libraryTarget = libraryTarget;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | TargetFlag.Card;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var card = context.STarget as SCard;
			if ( card == null || !sgame.IsValidPlayerIndex( card.owner ) )
			{
				result.NoTargets = true;
				return result;
			}
			SPlayer owner = sgame.GetPlayer( card.owner );
			// The hand is tried first and the graveyard only if that fails; a card in neither
			// place fizzles.
			if ( !owner.TryRemoveCardFromHand( card ) && !owner.Graveyard.TryRemove( card ) )
			{
				result.Fizzled = true;
				return result;
			}
			switch ( libraryTarget )
			{
				// Only the top placement passes the card's reveal bits along.
				case LibraryTargetT.Top: owner.library.AddCardToTop( card, card.revealed ); break;
				case LibraryTargetT.Bottom: owner.library.AddCardToBottom( card ); break;
				default: owner.library.AddCardShuffled( sgame.rng, card ); break;
			}
			// The check keeps RemoveEntity from being called with an iid that the table does not
			// hold.
			if ( sgame.Entities.ContainsKey( card.Iid ) )
			{
				sgame.RemoveEntity( card.Iid );
			}
			result.Success = true;
			return result;
		}
	}
}
