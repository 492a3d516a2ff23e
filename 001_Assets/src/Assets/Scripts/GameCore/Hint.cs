namespace BrisaTec.Ccg
{
	/// <summary>The hints shown to a player once (the deck editor's first-use hint, ...).</summary>
	public enum Hint
	{
		DeckEditor,
	}
}
