/*
 * Finds the host, the creature in the actor's lane on the actor's own side, and adds to it a clone
 * of each live ability of the target creature.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The creature in the actor's lane is spliced with the target creature: it gains copies of the target's abilities.</summary>
	public class SplicingLabEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Any;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var donor = context.STarget as SCreature;
			int playerIndex = context.sactor.GetPlayerIdx( sgame );
			// There is a host only when the actor has a valid player index and a lane (0 or more).
			SCreature host = sgame.IsValidPlayerIndex( playerIndex ) && context.sactor.Lane >= 0 ? sgame.GetPlayer( playerIndex ).Team.GetCreatureFromLane( context.sactor.Lane ) : null;
			// donor == host stops a creature from copying its own abilities.
			if ( donor == null || host == null || donor == host )
			{
				result.NoTargets = true;
				return result;
			}
			// The abilities are added with no triggers, and the host is both actor and target.
			var grantContext = new SActivationContext( sgame, host, TriggerSet.None, host );
			foreach ( var granted in donor.Abilities.GetAbilities( donor.CardData ) )
			{
				// Only live abilities are copied; the others are skipped.
				if ( granted.IsAlive )
				{
					host.AddAbility( ref grantContext, granted.Clone() );
				}
			}
			result.Success = true;
			return result;
		}
	}
}
