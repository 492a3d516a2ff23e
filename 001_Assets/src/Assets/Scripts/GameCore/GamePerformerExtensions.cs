namespace BrisaTec.Ccg
{
	public static class GamePerformerExtensions
	{
		/// <summary>Performs an event of this client's own (sent to the server when in a game).</summary>
		public static void Perform(this GamePerformer performer, IGameEvent gameEvent)
		{
			performer.Perform(gameEvent, true);
		}

		/// <summary>Performs an action that a player of this client took in its own user interface; null if done, else why not.</summary>
		public static string Perform(this GamePerformer performer, Player player, GameAction gameAction)
		{
			return performer.Perform(player, gameAction, true, true);
		}
	}
}
