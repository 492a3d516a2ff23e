namespace BrisaTec.Ccg
{
	/// <summary>The events that game script triggers and daily missions listen to: missions completed, and the game's own events (a card played, a creature summoned or dead, a match won, the game's end).</summary>
	public enum GameScriptEvent
	{
		CompleteMission,
		CompleteDailyMission,
		PlayCard,
		Summon,
		Death,
		WinMatch,
		EndGame,
	}
}
