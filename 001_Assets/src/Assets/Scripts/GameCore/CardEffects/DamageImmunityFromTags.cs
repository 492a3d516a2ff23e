namespace BrisaTec.Ccg
{
	/// <summary>
	/// The holder takes no damage from sources with the effect's tags: a lasting effect that damage reads; activating it
	/// does nothing more.
	/// </summary>
	class DamageImmunityFromTags : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.None;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			return new ActivationResult( ActivationResultType.Success, null );
		}
	}
}
