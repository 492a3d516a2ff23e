using System;

namespace BrisaTec.Ccg
{
	/// <summary>A line of the client's log for the server's log.</summary>
	[Serializable]
	public class LogMessage : NetMessage
	{
		public string Message;

		public LogMessage()
		{
			EMessage = EMessage.Log;
		}

		public LogMessage(string message) : this()
		{
			Message = message;
		}
	}
}
