namespace BrisaTec.Ccg
{
	/// <summary>The kinds of emote a player can send; the int value travels in EmoteEvent.Class. Count marks an emote not shown.</summary>
	public enum EmoteClass
	{
		Greeting,
		Praise,
		Diss,
		Thanks,
		Oops,
		Threaten,
		Boast,
		GoodGame,
		PlayAgain,
		Count,
	}
}
