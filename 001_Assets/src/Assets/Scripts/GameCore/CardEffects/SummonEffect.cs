/*
 * Builds a generated card from the GUID in the ability value at effectIndex, owned by the actor's
 * player. It puts that card in play as a creature in the empty target lane of that lane's team. It
 * triggers Summon and EnterPlay now and queues the EnterPlay finalization for later.
 */
namespace BrisaTec.Ccg
{
	/// <summary>A new creature (the ability's value names its card) enters the target lane on the actor's side.</summary>
	class SummonEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Owner | TargetFlag.Lane;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var lane = context.STarget as SLaneEntity;
			var values = ability.Values;
			// A lane target is required, along with a value at this effect's index.
			if ( lane == null || effectIndex >= values.Length || values[effectIndex] == null )
			{
				result.NoTargets = true;
				return result;
			}
			STeam team = sgame.GetTeam( lane.TeamIndex );
			// An occupied lane gives CantTarget, not NoTargets.
			if ( team.GetCreatureFromLane( lane.Lane ) != null )
			{
				result.CantTarget = true;
				return result;
			}
			GUID cardGuid = values[effectIndex].EvaluateGuid( ref context );
			int owner = context.sactor.GetPlayerIdx( sgame );
			var card = new SCard( sgame, cardGuid, owner, CardFlags.Generated, true, true );
			// The creature joins the team of the target lane, which comes from the lane and not
			// from the owner.
			var creature = new SCreature( sgame, sgame.GenerateIID(), card, team.TeamIndex );
			team.AddCreatureToLane( creature, lane.Lane );
			// The per-turn creature count rises only when the owner index is valid.
			if ( sgame.IsValidPlayerIndex( owner ) )
			{
				sgame.GetPlayer( owner ).CreaturesCreatedThisTurnCount++;
			}
			SAbilities.TriggerAbilities( new SActivationContext( sgame, creature, new TriggerSet( Trigger.Summon, Trigger.EnterPlay ), creature ) );
			// The Summon and EnterPlay abilities fire at once, and FinalizeEnterPlay then waits in
			// the trigger queue.
			sgame.Schedule( TriggerQueueNode.Type.FinalizeEnterPlay, new SActivationContext( sgame, creature, Trigger.EnterPlay, creature ) );
			result.Success = true;
			return result;
		}
	}
}
