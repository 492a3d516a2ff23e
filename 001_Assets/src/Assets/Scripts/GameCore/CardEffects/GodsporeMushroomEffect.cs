/*
 * Summons the actor's token card into each lane beside the actor, each as a generated card with a
 * fresh iid and its own presentation scope. The result stays NoTargets unless at least one summon
 * happens.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The actor spreads: each empty lane beside it on its side gets a creature of the actor's token card.</summary>
	public class GodsporeMushroomEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Any;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			int playerIndex = context.sactor.GetPlayerIdx( sgame );
			CardData cardData = context.sactor.CardData;
			int lane = context.sactor.Lane;
			if ( !sgame.IsValidPlayerIndex( playerIndex ) || cardData == null || !cardData.token.IsValid || lane < 0 )
			{
				result.NoTargets = true;
				return result;
			}
			SPlayer player = sgame.GetPlayer( playerIndex );
			// Neighbours outside the player's lane range, or already holding a team creature, are
			// skipped; an actor in lane 0 with lanes 0 to 3 only tries lane 1.
			player.GetLaneIndexes( out int minLane, out int maxLane );
			result.NoTargets = true;
			foreach ( int spread in new[] { lane - 1, lane + 1 } )
			{
				if ( spread < minLane || spread > maxLane || player.Team.GetCreatureFromLane( spread ) != null )
				{
					continue;
				}
				var spore = new SCard( sgame, cardData.token, playerIndex, CardFlags.Generated, true, true );
				string error;
				using ( var presentation = Presentation.Build( sgame, "GodsporeMushroomEffect" ) )
				{
					error = GameSimulator.SummonCreature( sgame, sgame.GenerateIID(), spore, player, spread, presentation );
				}
				if ( error != null )
				{
					// An error returns at once with a new Error result, so a spore already
					// summoned in the other lane stays on the board while the success flags set
					// for it are dropped.
					return new ActivationResult( ActivationResultType.Error, error );
				}
				result.NoTargets = false;
				result.Success = true;
			}
			return result;
		}
	}
}
