namespace BrisaTec.Ccg
{
	/// <summary>
	/// A lasting effect of a source: its secondary effect (mostly granting an ability) applies to every entity that its
	/// secondary target flags allow, on the whole board (global) or within the effect's range of the source's lane (local).
	/// </summary>
	class GlobalEffect : CardEffect
	{
		readonly bool global;

		public GlobalEffect( bool global )
		{
			this.global = global;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.None;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			int range = global ? -1 : ability.Data.effects[effectIndex].SecondaryTargetMaxRange;
			return AllTargets.Apply( this, ref context, ability, effectIndex, range );
		}
	}
}
