namespace BrisaTec.Ccg
{
	/// <summary>The kinds of game a deck keeps a record of: casual or ranked, against the AI or a human.</summary>
	public enum CompactGameMode
	{
		Invalid = 0,
		CAi,
		CHu,
		RAi,
		RHu,
	}
}
