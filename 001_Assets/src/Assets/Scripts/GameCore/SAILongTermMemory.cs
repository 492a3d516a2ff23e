namespace BrisaTec.Ccg
{
	/// <summary>
	/// What an AI keeps from one decision to the next over a game: the game states it has already been in, so that it
	/// does not choose moves that only lead back to them.
	/// </summary>
	public class SAILongTermMemory
	{
	}
}
