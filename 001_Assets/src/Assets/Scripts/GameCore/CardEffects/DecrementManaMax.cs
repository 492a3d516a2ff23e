/*
 * Lowers the clear gem count of the player chosen by EffectAmount.PlayerOf by the constructor's
 * count, then cuts current clear mana down to the new maximum. Only the clear slot is touched.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The target player's mana pool at the start of a turn shrinks (its coloured gems stay).</summary>
	class DecrementManaMax : CardEffect
	{
		readonly int count;

		public DecrementManaMax( int count )
		{
			this.count = count;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			if ( player == null )
			{
				result.NoTargets = true;
				return result;
			}
			int clear = (int)ManaType.Clear;
			// With no clear gems there is nothing to lower, so the result is reported as fizzled
			// instead of successful.
			if ( player.manaGems[clear] == 0 )
			{
				result.Fizzled = true;
				return result;
			}
			// The gem count stops at zero, and clear mana above it is cut down. For example, 4
			// gems and 4 mana with count 1 give 3 and 3, and 2 gems with count 3 give 0 gems and 0
			// mana.
			player.manaGems[clear] = Math.Max( 0, player.manaGems[clear] - count );
			player.mana[clear] = Math.Min( player.mana[clear], player.manaGems[clear] );
			result.Success = true;
			return result;
		}
	}
}
