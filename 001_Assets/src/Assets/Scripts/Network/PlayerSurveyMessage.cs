/*
 * Wraps a whole PlayerSurvey in a PlayerSurvey message; neither constructor sets a request token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's survey answers.</summary>
	[Serializable]
	public class PlayerSurveyMessage : NetMessage
	{
		public PlayerSurvey PlayerSurvey;

		public PlayerSurveyMessage()
		{
			EMessage = EMessage.PlayerSurvey;
		}

		public PlayerSurveyMessage(PlayerSurvey playerSurvey) : this()
		{
			PlayerSurvey = playerSurvey;
		}
	}
}
