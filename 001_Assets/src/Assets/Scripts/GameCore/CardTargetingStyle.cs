namespace BrisaTec.Ccg
{
	/// <summary>How the targets of a card's ability are chosen.</summary>
	public enum CardTargetingStyle
	{
		/// <summary>The ability needs no target.</summary>
		None,
		/// <summary>Targets on the board, picked with the targeting controller's arrows.</summary>
		TargetingController,
		/// <summary>A card of a player's hand.</summary>
		CardInHand,
		/// <summary>A card of a player's graveyard, picked in a card wheel.</summary>
		CardInGraveyard,
	}
}
