namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target player's side marches one lane on: each creature (when the orders go to the controllers) and each lane
	/// enchantment (when they go to the enchantments too) takes the next lane when it is free, the farthest first.
	/// </summary>
	public class MarchingOrdersEffect : CardEffect
	{
		readonly bool byController;
		readonly bool enchantmentsToo;

		public MarchingOrdersEffect( bool byController, bool enchantmentsToo )
		{
			this.byController = byController;
			this.enchantmentsToo = enchantmentsToo;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			if ( player == null )
			{
				result.NoTargets = true;
				return result;
			}
			STeam team = player.Team;
			player.GetLaneIndexes( out int minLane, out int maxLane );
			bool moved = false;
			for ( int lane = maxLane - 1; lane >= minLane; lane-- )
			{
				SCreature creature = team.GetCreatureFromLane( lane );
				if ( byController && creature != null && team.GetCreatureFromLane( lane + 1 ) == null )
				{
					team.RemoveCreatureFromLane( creature );
					team.AddCreatureToLane( creature, lane + 1 );
					SAbilities.TriggerAbilities( new SActivationContext( sgame, creature, Trigger.Move, creature, lane, lane + 1 ) );
					moved = true;
				}
				SLaneEnchantment enchantment = team.GetEnchantmentFromLane( lane );
				if ( enchantmentsToo && enchantment != null && team.GetEnchantmentFromLane( lane + 1 ) == null )
				{
					team.RemoveEnchantmentFromLane( enchantment );
					team.AddEnchantmentToLane( enchantment, lane + 1 );
					moved = true;
				}
			}
			result.NoTargets = !moved;
			result.Success = moved;
			return result;
		}
	}
}
