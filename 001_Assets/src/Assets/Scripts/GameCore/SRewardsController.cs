namespace BrisaTec.Ccg
{
	/// <summary>
	/// The server side of the rewards (a stand-alone client runs its own): store purchases and daily mission claims are
	/// validated and performed with it. It holds no state of its own yet: the rewards go into the player's data.
	/// </summary>
	public class SRewardsController
	{
	}
}
