namespace BrisaTec.Ccg
{
	/// <summary>
	/// Until it expires, the card's enchantments may replace the enchantment of a lane whose creature has the effect's
	/// tags (SCard.AllowClobberTags reads it); activating it does nothing more.
	/// </summary>
	class AllowClobberTags : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.None;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			return new ActivationResult( ActivationResultType.Success, null );
		}
	}
}
