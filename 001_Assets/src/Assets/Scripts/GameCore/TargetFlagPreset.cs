/*
 * Shared flag sets built once, when the class is first used. As structs they are copied on each
 * read, so a caller that changes its copy (PostProcess, say) leaves the preset as it is. Static
 * fields initialize in textual order, so each combined preset must stay below the presets it is
 * built from, or it would take them as empty sets.
 */
namespace BrisaTec.Ccg
{
	/// <summary>
	/// The common sets of target flags.
	/// </summary>
	public static class TargetFlagPreset
	{
		public static readonly TargetFlagSet None = new TargetFlagSet();
		public static readonly TargetFlagSet Owner = new TargetFlagSet( TargetFlag.Owner );
		public static readonly TargetFlagSet Ally = new TargetFlagSet( TargetFlag.Ally );
		public static readonly TargetFlagSet Opponent = new TargetFlagSet( TargetFlag.Opponent );
		public static readonly TargetFlagSet OpponentAlly = new TargetFlagSet( TargetFlag.OpponentAlly );
		public static readonly TargetFlagSet Friendly = new TargetFlagSet( TargetFlag.Owner, TargetFlag.Ally );
		public static readonly TargetFlagSet Enemy = new TargetFlagSet( TargetFlag.Opponent, TargetFlag.OpponentAlly );
		/// <summary>
		/// Owner, Ally, Opponent and OpponentAlly together.
		/// </summary>
		public static readonly TargetFlagSet AnyRelation = Friendly | Enemy;
		public static readonly TargetFlagSet AnyPlayer = AnyRelation | TargetFlag.Player;
		/// <summary>
		/// This set and the two below are what TargetFlagSet.PostProcess tests to add the Card flag
		/// and the zone flag that an "in zone" flag implies.
		/// </summary>
		public static readonly TargetFlagSet CardsInGraveyard = new TargetFlagSet( TargetFlag.CreatureInGraveyard, TargetFlag.LaneEnchantmentInGraveyard, TargetFlag.SpellInGraveyard, TargetFlag.PlayerModifierInGraveyard );
		public static readonly TargetFlagSet CardsInLibrary = new TargetFlagSet( TargetFlag.CreatureInLibrary, TargetFlag.LaneEnchantmentInLibrary, TargetFlag.SpellInLibrary, TargetFlag.PlayerModifierInLibrary );
		public static readonly TargetFlagSet CardsInHand = new TargetFlagSet( TargetFlag.CreatureInHand, TargetFlag.LaneEnchantmentInHand, TargetFlag.SpellInHand, TargetFlag.PlayerModifierInHand );
		/// <summary>
		/// Holds every relation, entity type and zone flag listed here, but none of the "in zone"
		/// card flags or the redirect flags such as EffectController or Activator.
		/// </summary>
		public static readonly TargetFlagSet Any = AnyRelation | new TargetFlagSet( TargetFlag.Card, TargetFlag.Creature, TargetFlag.Lane, TargetFlag.LaneEnchantment, TargetFlag.Player,
			TargetFlag.Library, TargetFlag.Graveyard, TargetFlag.PlayerModifier, TargetFlag.PlayerModifierSlot, TargetFlag.Brand, TargetFlag.Path, TargetFlag.Power );
	}
}
