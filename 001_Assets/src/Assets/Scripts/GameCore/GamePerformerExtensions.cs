using BrisaTec.Util;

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

		/// <summary>
		/// Performs an action of this client's own. predict: taken in the player's own user interface (false: forced,
		/// e.g. by the decision timer). delayResults: the end screen waits for the game's results (a concede: the
		/// server's word on the game) even where none would be expected.
		/// </summary>
		public static string Perform(this GamePerformer performer, Player player, GameAction gameAction, bool predict = true, bool delayResults = false)
		{
			string error = performer.Perform(player, gameAction, true, predict);
			if (error == null && delayResults)
			{
				SceneSingleton<GameController>.Instance.DontExpectResults = false;
			}
			return error;
		}
	}
}
