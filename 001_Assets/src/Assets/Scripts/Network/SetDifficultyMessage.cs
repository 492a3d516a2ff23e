/*
 * Sends the AI difficulty the player chose as one SetDifficulty message; neither constructor sets
 * a request token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The AI difficulty the player chose.</summary>
	[Serializable]
	public class SetDifficultyMessage : NetMessage
	{
		public GameDifficulty Difficulty;

		public SetDifficultyMessage()
		{
			EMessage = EMessage.SetDifficulty;
		}

		public SetDifficultyMessage(GameDifficulty difficulty) : this()
		{
			Difficulty = difficulty;
		}
	}
}
