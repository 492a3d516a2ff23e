using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player level (game data): the experience it takes, what a player of that level has (hit points, minimum deck
	/// size, relic and artifact slots) and the rewards of reaching it.
	/// </summary>
	[Serializable]
	public class PlayerLevelData
	{
		public int Level;
		public int Experience;
		public int HitPoints;
		public int MinDeck;
		public int RelicSlots;
		public int ArtifactSlots;
		public Rewards Rewards;
	}
}
