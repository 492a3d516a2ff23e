using System;

namespace BrisaTec.Ccg
{
	/// <summary>A notice to every player (a string table key when Localize is set).</summary>
	[Serializable]
	public class NotificationBroadcastMessage : NetMessage
	{
		public bool Localize;
		public string Message;

		/// <summary>
		/// Localize starts false, so Message is plain text unless it is set.
		/// </summary>
		public NotificationBroadcastMessage()
		{
			EMessage = EMessage.NotificationBroadcast;
		}
	}
}
