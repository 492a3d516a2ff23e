/*
 * Removes a target from the game through GameSimulator.Banish, and, when the constructor flag asks
 * for it, has the owner's library recall that card afterwards. Errors from the simulator are
 * passed back in the result unchanged.
 */
namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target (creature, enchantment, modifier or card) leaves the game. With removeReferencesToCard, the abilities
	/// that its library kept for the card are forgotten too.
	/// </summary>
	class BanishEffect : CardEffect
	{
		readonly bool removeReferencesToCard;

		public BanishEffect( bool removeReferencesToCard )
		{
			this.removeReferencesToCard = removeReferencesToCard;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | new TargetFlagSet( TargetFlag.Creature, TargetFlag.LaneEnchantment, TargetFlag.PlayerModifier, TargetFlag.Card );

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var target = context.STarget;
			if ( target == null || target == NullSEntity.Instance )
			{
				result.NoTargets = true;
				return result;
			}
			// The card's iid and owner are read before the banish because the recall below needs
			// them once the target has left the game. A target with a card uses the card's own iid
			// and owner; any other target uses the entity's iid and player index.
			IID cardIid = target.HasCard && target.SCard != null ? target.SCard.Iid : target.Iid;
			int owner = target.HasCard && target.SCard != null ? target.SCard.owner : target.GetPlayerIdx( sgame );
			string error = GameSimulator.Banish( sgame, target, true );
			if ( error != null )
			{
				result.SetError( error );
				return result;
			}
			// If the game rejects the owner index, the recall is skipped and the banish still
			// counts as a success.
			if ( removeReferencesToCard && sgame.IsValidPlayerIndex( owner ) )
			{
				sgame.GetPlayer( owner ).library.Recall( cardIid );
			}
			result.Destroyed = true;
			result.Success = true;
			return result;
		}
	}
}
