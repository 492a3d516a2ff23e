namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player's card collection as the server-side rules read it: how many copies of a card the player owns.
	/// </summary>
	public interface ICardCollection
	{
		uint GetCardCount( GUID cardGuid );
	}
}
