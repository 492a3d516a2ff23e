namespace BrisaTec.Ccg
{
	/// <summary>The effect's secondary effect is applied to every entity of the game that its secondary target flags allow.</summary>
	class ApplyAllEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.None;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			return AllTargets.Apply( this, ref context, ability, effectIndex, -1 );
		}
	}
}
