namespace BrisaTec.Ccg
{
	/// <summary>The phase of a game: before it starts, normal play, end of turn, over, or a decision that is pending.</summary>
	public enum GamePhaseT
	{
		Begin,
		Play,
		EndTurn,
		GameOver,
		Divination,
		DivinationAndDraw,
		DrawCardAndShuffle,
		ActivateTargetedAbility,
		Pillage,
		PlayCardOutOfTurn,
		DiscardEffect,
		DefyDeath,
	}
}
