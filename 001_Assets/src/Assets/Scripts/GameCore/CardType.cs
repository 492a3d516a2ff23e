namespace BrisaTec.Ccg
{
	/// <summary>
	/// The kind of a card. The kinds before Count are those that a deck holds; PlayerModifierInfinite and the kinds after
	/// Count (tokens made in play, wildcards, items, the player card) are not collected.
	/// </summary>
	public enum CardType
	{
		Creature,
		Spell,
		LaneEnchantment,
		Artifact,
		Brand,
		Terrain,
		Building,
		Event,
		Path,
		Power,
		PlayerModifierInfinite,
		Count,
		Token,
		Item,
		Wild,
		Player,
	}
}
