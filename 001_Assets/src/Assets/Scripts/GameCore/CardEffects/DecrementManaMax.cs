using System;

namespace BrisaTec.Ccg
{
	/// <summary>The target player loses gems (from the colours it has most of), and their mana.</summary>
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
			for ( int n = 0; n < count; n++ )
			{
				int most = 0;
				for ( int i = 1; i < player.manaGems.Length; i++ )
				{
					if ( player.manaGems[i] > player.manaGems[most] )
					{
						most = i;
					}
				}
				if ( player.manaGems[most] == 0 )
				{
					result.Fizzled = true;
					break;
				}
				player.manaGems[most]--;
				player.mana[most] = Math.Min( player.mana[most], player.manaGems[most] );
			}
			result.Success = true;
			return result;
		}
	}
}
