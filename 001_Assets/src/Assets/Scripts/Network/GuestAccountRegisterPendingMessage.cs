using System;

namespace BrisaTec.Ccg
{
	/// <summary>The guest account waits for its email to be checked.</summary>
	[Serializable]
	public class GuestAccountRegisterPendingMessage : NetMessage
	{
		public string PlayerName;
		public string PendingEmail;

		public GuestAccountRegisterPendingMessage()
		{
			EMessage = EMessage.GuestAccountRegisterPending;
		}
	}
}
