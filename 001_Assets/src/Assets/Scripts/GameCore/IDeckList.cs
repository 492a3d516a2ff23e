namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player's list of decks as the server-side rules see it (IPlayerData.Decklist).
	/// </summary>
	public interface IDeckList
	{
	}
}
