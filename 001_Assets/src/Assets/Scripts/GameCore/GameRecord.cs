using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A recorded game: its state and the history of actions played, as saved, replayed and resynced.</summary>
	[Serializable]
	public class GameRecord
	{
		public SGame GameState;
		public GameHistory History;

		/// <summary>Reads a game record from JSON (flags: Json.OptionFlags.PerformVersioning to upgrade an old one); null if it does not parse.</summary>
		public static GameRecord Parse(string data, Json.OptionFlags flags)
		{
			return Json.Parse(data, out GameRecord record, flags) ? record : null;
		}

		/// <summary>
		/// Plays the history again from the game's setup, checking each action's checksums before and after it: the
		/// game at action maxActionIndex (after all of them when it is negative), or null if an action does not match.
		/// validateId is the account whose view the game is set up for; a shallow check applies the actions without
		/// validating them first.
		/// </summary>
		public static SGame Validate(GameSetup gameSetup, GameHistory history, DBID validateId, int maxActionIndex, bool shallow)
		{
			if (!XDebug.Verify(gameSetup != null && history != null))
			{
				return null;
			}

			SGame sgame = new SGame(gameSetup, true);
			GameSimulator.SetupGame(sgame, validateId, true);
			GameSimulator.BeginGame(sgame);

			int count = maxActionIndex < 0 ? history.Count : Math.Min(maxActionIndex, history.Count);
			for (int i = 0; i < count; ++i)
			{
				if (sgame.Checksum(0) != history[i].PreChecksum)
				{
					XDebug.LogWarning($"GameRecord.Validate: pre-checksum mismatch at action {i}");
					return null;
				}

				int playerIdx = sgame.GetPlayer(history[i].AccountId);
				if (playerIdx < 0)
				{
					XDebug.LogWarning($"GameRecord.Validate: invalid player {history[i].AccountId} at action {i}");
					return null;
				}

				GameAction action = history[i].Action;
				if (!shallow)
				{
					string invalid = GameSimulator.ValidateAction(sgame, playerIdx, action, out SGame losDebug, out uint losChecksum);
					if (invalid != null)
					{
						XDebug.LogWarning($"GameRecord.Validate: action {i} is not valid: {invalid}");
						return null;
					}
				}

				string error = GameSimulator.ApplyAction(sgame, playerIdx, action, false);
				if (error != null)
				{
					XDebug.LogWarning($"GameRecord.Validate: action {i} failed: {error}");
					return null;
				}

				if (sgame.Checksum(0) != history[i].PostChecksum)
				{
					XDebug.LogWarning($"GameRecord.Validate: post-checksum mismatch at action {i}");
					return null;
				}
			}
			return sgame;
		}
	}
}
