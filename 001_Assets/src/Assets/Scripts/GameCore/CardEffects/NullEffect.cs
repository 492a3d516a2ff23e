namespace BrisaTec.Ccg
{
	/// <summary>
	/// An effect that does nothing when activated: the keywords (Defender, Agile, Stealth, ...) whose whole work is the
	/// flag their ability gives, and the effects that others read (SuppressEffect).
	/// </summary>
	class NullEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.None;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			return new ActivationResult( ActivationResultType.Success, null );
		}
	}
}
