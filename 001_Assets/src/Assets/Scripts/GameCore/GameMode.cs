namespace BrisaTec.Ccg
{
	/// <summary>How the players sit: one against one, or two teams of two sharing a side of thirteen lanes.</summary>
	public enum GameMode
	{
		FreeForAll,
		TwoHeadedGiant,
	}
}
