namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target gets the effect's secondary ability (sourced to the actor, with the effect's expiry flags). With frozen
	/// values, the values are worked out now instead of each time the granted ability reads them.
	/// </summary>
	class GrantAbilityEffect : CardEffect
	{
		readonly bool freezeValues;

		public GrantAbilityEffect( bool freezeValues )
		{
			this.freezeValues = freezeValues;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Any;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var effectData = ability.Data.effects[effectIndex];
			var target = context.STarget;
			if ( effectData.SecondaryAbility == null )
			{
				result.SetError( "GrantAbilityEffect: no ability to grant in " + ability.Name );
				return result;
			}
			if ( target == null || target == NullSEntity.Instance )
			{
				result.NoTargets = true;
				return result;
			}
			AbilityValue[] values = effectData.Values;
			if ( freezeValues && values != null )
			{
				var frozen = new AbilityValue[values.Length];
				for ( int i = 0; i < values.Length; i++ )
				{
					frozen[i] = values[i] != null ? new AbilityValue( values[i].EvaluateLong( ref context ) ) : null;
				}
				values = frozen;
			}
			var flags = effectData.secondaryAbilityFlags | SCardAbility.Flags.NonBaseAbility;
			var granted = new SCardAbility( effectData.SecondaryAbility, context.sactor.CardGuid, effectData.secondaryCost, flags, values,
				context.sactor.Iid, sgame.GenerateAbilityIid( flags, context.sactor.Iid ), sgame.AllPlayersRevealedFlags );
			if ( !AbilityTarget.Add( target, ref context, granted ) )
			{
				result.Fizzled = true;
				return result;
			}
			result.Success = true;
			return result;
		}
	}
}
