namespace BrisaTec.Ccg
{
	public static class GamePerformerExtensions
	{
		/// <summary>Performs an event of this client's own (sent to the server when in a game).</summary>
		public static void Perform(this GamePerformer performer, IGameEvent gameEvent)
		{
			performer.Perform(gameEvent, true);
		}
	}
}
