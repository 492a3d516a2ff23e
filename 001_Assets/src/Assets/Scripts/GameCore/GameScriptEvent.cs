namespace BrisaTec.Ccg
{
	/// <summary>The events that game script triggers and daily missions listen to.</summary>
	public enum GameScriptEvent
	{
		CompleteMission,
		CompleteDailyMission,
	}
}
