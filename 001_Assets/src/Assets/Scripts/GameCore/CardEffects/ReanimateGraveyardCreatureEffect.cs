/*
 * Finds the graveyard's lowest-index creature card and an empty lane of the target player,
 * searching from the target lane. It then takes the card out of the graveyard and summons it
 * there. No player, no creature card or no free lane gives NoTargets. A summon error becomes an
 * Error result.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The creature card at the bottom of the target player's graveyard (the first to go there) comes back into an empty lane of the player.</summary>
	public class ReanimateGraveyardCreatureEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			SCard scard = null;
			// The scan stops at the first creature card from index 0 up; a null player skips the
			// loop, so scard stays null.
			for ( int i = 0; player != null && i < player.graveyard.Count; i++ )
			{
				if ( player.graveyard.At( i ).CardData.type == CardType.Creature )
				{
					scard = player.graveyard.At( i );
					break;
				}
			}
			int lane = -1;
			if ( scard != null )
			{
				player.GetLaneIndexes( out int minLane, out int maxLane );
				// A target lane outside the player's range falls back to the first lane.
				int wanted = context.targetLane >= minLane && context.targetLane <= maxLane ? context.targetLane : minLane;
				for ( int n = 0; n <= maxLane - minLane && lane < 0; n++ )
				{
					// The search wraps around the player's lanes. With minLane 0, maxLane 3 and
					// wanted 2, n = 0..3 tries lanes 2, 3, 0, 1.
					int candidate = minLane + (wanted - minLane + n) % (maxLane - minLane + 1);
					if ( player.Team.GetCreatureFromLane( candidate ) == null )
					{
						lane = candidate;
					}
				}
			}
			// Here lane is -1 when there was no player, no creature card, or every lane is taken.
			if ( lane < 0 )
			{
				result.NoTargets = true;
				return result;
			}
			player.graveyard.Remove( sgame, scard );
			string error;
			using ( var presentation = Presentation.Build( sgame, "ReanimateGraveyardCreatureEffect" ) )
			{
				error = GameSimulator.SummonCreature( sgame, sgame.GenerateIID(), scard, player, lane, presentation );
			}
			// A non-null string from SummonCreature is the reason the summon failed.
			if ( error != null )
			{
				return new ActivationResult( ActivationResultType.Error, error );
			}
			result.Success = true;
			return result;
		}
	}
}
