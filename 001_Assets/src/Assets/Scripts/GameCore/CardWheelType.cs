namespace BrisaTec.Ccg
{
	/// <summary>
	/// What a card wheel shows: a zone to look at, a zone to pick targets from, the end of turn discard, or a custom list.
	/// </summary>
	public enum CardWheelType
	{
		/// <summary>
		/// Custom shows a list supplied by the caller instead of a zone.
		/// </summary>
		Custom,
		HandTargeting,
		GraveyardTargeting,
		GraveyardZoom,
		LibraryTargeting,
		LibraryZoom,
		EndOfTurnDiscard,
	}
}
