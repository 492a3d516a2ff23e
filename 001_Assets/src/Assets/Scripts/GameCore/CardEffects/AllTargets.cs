/*
 * Gathers every player, each card in a player's hand, each non-null player modifier, and for each
 * team each lane's creature and enchantment. The secondary effect then runs once per entity, each
 * time with a context retargeted at that entity. The first error stops the loop and is returned as
 * is; otherwise the result is success if any target succeeded, and no targets if none did.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Applies an effect's secondary effect to each entity of the game (within a lane range of the actor, when one is given).</summary>
	static class AllTargets
	{
		static IEnumerable<ISEntity> entities( SGame sgame )
		{
			foreach ( var player in sgame.players )
			{
				yield return player;
				foreach ( var card in player.hand )
				{
					yield return card;
				}
				foreach ( var modifier in player.PlayerModifiers )
				{
					if ( modifier != null )
					{
						yield return modifier;
					}
				}
			}
			foreach ( var team in sgame.teams )
			{
				for ( int lane = 0; team != null && lane < sgame.LanesPerSide; lane++ )
				{
					var creature = team.GetCreatureFromLane( lane );
					if ( creature != null )
					{
						yield return creature;
					}
					var enchantment = team.GetEnchantmentFromLane( lane );
					if ( enchantment != null )
					{
						yield return enchantment;
					}
				}
			}
		}

		public static ActivationResult Apply( CardEffect effect, ref SActivationContext context, SCardAbility ability, int effectIndex, int range )
		{
			var result = new ActivationResult( ActivationResultType.NoTargets, null );
			int actorLane = context.sactor.Lane;
			// The targets are copied into a list first, so the set is fixed before any effect
			// runs, even if effects change hands or lanes.
			var targets = new List<ISEntity>( entities( context.sgame ) );
			foreach ( var target in targets )
			{
				// A negative range means no lane limit; otherwise anything with a negative Lane is
				// skipped, and a target must lie within range lanes of the actor: range 1 with the
				// actor in lane 2 takes lanes 1 to 3.
				if ( range >= 0 && (actorLane < 0 || target.Lane < 0 || Math.Abs( target.Lane - actorLane ) > range) )
				{
					continue;
				}
				var targetContext = new SActivationContext( context.sgame, context.sactor, context.triggers, target, context.ValueStore );
				var targetResult = CardEffect.ApplySecondaryEffect( effect, ref targetContext, ability, effectIndex );
				if ( targetResult.Error != null )
				{
					return targetResult;
				}
				if ( targetResult.Success )
				{
					result.NoTargets = false;
					result.Success = true;
				}
			}
			return result;
		}
	}
}
