namespace BrisaTec.Ccg
{
	/// <summary>The essence reward shown after a game: shown and hidden as the gold reward is.</summary>
	public class RewardEssence : RewardGold
	{
	}
}
