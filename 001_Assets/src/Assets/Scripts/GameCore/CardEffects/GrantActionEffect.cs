/*
 * Adds actions to a living creature, with the enum choosing which counters grow. Standard adds
 * only standard actions, Move adds only move actions, and Legacy adds to both because each check
 * excludes just the other type.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The target creature gets actions back this turn: standard actions, moves, or both (legacy).</summary>
	class GrantActionEffect : CardEffect
	{
		public enum GrantActionType
		{
			Legacy,
			Standard,
			Move,
		}

		readonly GrantActionType grantActionType;

		public GrantActionEffect( GrantActionType grantActionType )
		{
			this.grantActionType = grantActionType;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | TargetFlag.Creature;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			var creature = context.STarget as SCreature;
			if ( creature == null || !creature.IsAlive )
			{
				result.NoTargets = true;
				return result;
			}
			int count = EffectAmount.Of( ref context, ability, effectIndex );
			// A zero or negative amount becomes one, so at least one action is granted: amount 0
			// gives +1 and amount 2 gives +2.
			if ( count <= 0 )
			{
				count = 1;
			}
			if ( grantActionType != GrantActionType.Move )
			{
				creature.StandardActions += (ushort)count;
			}
			if ( grantActionType != GrantActionType.Standard )
			{
				creature.MoveActions += (ushort)count;
			}
			result.Success = true;
			return result;
		}
	}
}
