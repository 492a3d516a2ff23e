namespace BrisaTec.Ccg
{
	/// <summary>
	/// The effect's secondary ability is activated at once on the target, as the actor's (a one-off use of an ability that
	/// the actor does not keep). With checkCondition, the secondary condition must hold.
	/// </summary>
	class ActivateAbilityEffect : CardEffect
	{
		readonly bool checkCondition;

		public ActivateAbilityEffect( bool checkCondition )
		{
			this.checkCondition = checkCondition;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Any;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var effectData = ability.Data.effects[effectIndex];
			if ( effectData.SecondaryAbility == null )
			{
				result.SetError( "ActivateAbilityEffect: no ability to activate in " + ability.Name );
				return result;
			}
			if ( checkCondition && effectData.SecondaryConditionEval != null && effectData.SecondaryConditionEval.Evaluate( ref context ) == 0 )
			{
				result.Fizzled = true;
				return result;
			}
			var activated = new SCardAbility( effectData.SecondaryAbility, context.sactor.CardGuid, effectData.secondaryCost, effectData.secondaryAbilityFlags,
				effectData.Values, context.sactor.Iid, sgame.GenerateAbilityIid( effectData.secondaryAbilityFlags, context.sactor.Iid ), sgame.AllPlayersRevealedFlags );
			bool consumed;
			string error = activated.Activate( new SActivationContext( sgame, context.sactor, Trigger.TriggeredActivation, context.STarget, context.ValueStore ), out consumed );
			if ( error != null )
			{
				result.SetError( error );
				return result;
			}
			result.Success = true;
			return result;
		}
	}
}
