namespace BrisaTec.Ccg
{
	/// <summary>What every simulation entity answers from its abilities.</summary>
	public static class ISEntityExtensions
	{
		/// <summary>Whether the entity's abilities (over its card's) give any of the effect flags.</summary>
		public static bool HasEffectFlag(this ISEntity entity, CardEffectFlagSet flags)
		{
			if (entity == null || entity.Abilities == null)
			{
				return false;
			}
			return (entity.Abilities.GetEffectFlags(entity.CardData) & flags).HasAnyFlags;
		}
	}
}
