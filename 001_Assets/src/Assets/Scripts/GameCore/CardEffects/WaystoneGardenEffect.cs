namespace BrisaTec.Ccg
{
	/// <summary>The target creature of the actor's side steps through the waystone: it moves into the actor's lane when that lane is free.</summary>
	public class WaystoneGardenEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Any;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var creature = context.STarget as SCreature;
			int lane = context.sactor.Lane;
			if ( creature == null || lane < 0 || creature.Lane == lane || creature.TeamIndex != context.sactor.GetTeamIndex( sgame )
				|| creature.Team.GetCreatureFromLane( lane ) != null )
			{
				result.NoTargets = true;
				return result;
			}
			int from = creature.Lane;
			creature.Team.RemoveCreatureFromLane( creature );
			creature.Team.AddCreatureToLane( creature, lane );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, creature, Trigger.Move, creature, from, lane ) );
			result.Success = true;
			return result;
		}
	}
}
