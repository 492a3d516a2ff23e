using System;

namespace BrisaTec.Ccg
{
	/// <summary>The server's greeting: its clock, and the notices to show at login.</summary>
	[Serializable]
	public class GreetingsMessage : NetMessage
	{
		public DateTime ServerTimeUtc;
		public string LoginAlert;
		public string ServerAnnouncement;

		public GreetingsMessage()
		{
			EMessage = EMessage.Hello;
		}
	}
}
