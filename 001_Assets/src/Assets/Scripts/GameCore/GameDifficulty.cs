namespace BrisaTec.Ccg
{
	/// <summary>
	/// The difficulty of games against the AI.
	/// </summary>
	public enum GameDifficulty
	{
		Easy,
		Normal,
		Hard,
	}
}
