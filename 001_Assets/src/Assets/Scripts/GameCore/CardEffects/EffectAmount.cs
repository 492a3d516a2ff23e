namespace BrisaTec.Ccg
{
	/// <summary>
	/// The amount an effect of an ability works with: the ability's value for the effect (else the effect's value in the
	/// data), plus its extra value expression.
	/// </summary>
	static class EffectAmount
	{
		public static int Of( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			var effectData = ability.Data.effects[effectIndex];
			var values = ability.Values;
			long amount = effectIndex < values.Length && values[effectIndex] != null ? values[effectIndex].EvaluateLong( ref context ) : effectData.effectValue;
			if ( effectData.ExtraValueEval != null )
			{
				amount += effectData.ExtraValueEval.Evaluate( ref context );
			}
			return (int)amount;
		}

		/// <summary>The player the effect works on: the target when it is a player, else the target's (or the actor's) player.</summary>
		public static SPlayer PlayerOf( ref SActivationContext context )
		{
			var player = context.STarget as SPlayer;
			if ( player != null )
			{
				return player;
			}
			var entity = context.STarget != null && context.STarget != NullSEntity.Instance ? context.STarget : context.sactor;
			int index = entity.GetPlayerIdx( context.sgame );
			return context.sgame.IsValidPlayerIndex( index ) ? context.sgame.GetPlayer( index ) : null;
		}
	}
}
