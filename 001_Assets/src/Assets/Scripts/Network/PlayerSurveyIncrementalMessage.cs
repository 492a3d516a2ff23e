/*
 * Sends one survey answer, a stage and its response key, as a PlayerSurveyIncremental message;
 * neither constructor sets a token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>One answer of the introduction survey.</summary>
	[Serializable]
	public class PlayerSurveyIncrementalMessage : NetMessage
	{
		public string Stage;
		public string ResponseKey;

		public PlayerSurveyIncrementalMessage()
		{
			EMessage = EMessage.PlayerSurveyIncremental;
		}

		public PlayerSurveyIncrementalMessage(string stage, string responseKey) : this()
		{
			Stage = stage;
			ResponseKey = responseKey;
		}
	}
}
