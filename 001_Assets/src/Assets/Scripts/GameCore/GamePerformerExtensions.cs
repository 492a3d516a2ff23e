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
		/// e.g. by the decision timer). delayResults: when it ends the game, the end screen waits for the game's results;
		/// else none are expected.
		/// </summary>
		public static string Perform(this GamePerformer performer, Player player, GameAction gameAction, bool predict = true, bool delayResults = false)
		{
			string error = performer.Perform(player, gameAction, true, predict);
			GameController game = SceneSingleton<GameController>.Instance;
			if (error == null && !delayResults && game.SGame != null && game.SGame.IsGameOver)
			{
				game.DontExpectResults = true;
			}
			return error;
		}
	}
}
