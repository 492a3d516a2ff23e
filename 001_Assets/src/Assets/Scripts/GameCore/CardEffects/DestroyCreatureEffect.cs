/*
 * Kills a creature target through GameSimulator.KillCreature under two constructor switches. One
 * lets the Invulnerable effect flag block the kill, and the other decides whether the shared
 * reveal-and-present step runs at all.
 */
namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target creature dies: destroyed (an invulnerable creature resists, and the actor's stealth breaks) or
	/// sacrificed by its controller.
	/// </summary>
	class DestroyCreatureEffect : CardEffect
	{
		readonly bool respectsInvulnerable;
		readonly bool breaksStealth;

		public DestroyCreatureEffect( bool respectsInvulnerable, bool breaksStealth )
		{
			this.respectsInvulnerable = respectsInvulnerable;
			this.breaksStealth = breaksStealth;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | TargetFlag.Creature;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			// Without breaksStealth the result starts as a plain Zero result, and
			// InitializeAndTryRevealStealthAndPresent is never called.
			ActivationResult result = breaksStealth
				? InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true )
				: new ActivationResult( ActivationResultType.Zero, null );
			var creature = context.STarget as SCreature;
			// A creature that has left play is reported as no target instead of being killed
			// again.
			if ( creature == null || !creature.IsInPlay( sgame ) )
			{
				result.NoTargets = true;
				return result;
			}
			if ( respectsInvulnerable && creature.HasEffectFlag( CardEffectFlag.Invulnerable ) )
			{
				result.Invulnerable = true;
				return result;
			}
			string error = GameSimulator.KillCreature( sgame, creature );
			if ( error != null )
			{
				result.SetError( error );
				return result;
			}
			result.Destroyed = true;
			result.Success = true;
			return result;
		}
	}
}
