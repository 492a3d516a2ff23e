/*
 * Reports that a login notification was seen, under EMessage.LoginNotification, the same kind as
 * LoginNotificationMessage_FeCl; no Token is set, so it stays 0.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player has seen a login notification.</summary>
	[Serializable]
	public class LoginNotificationAcknowledged_ClFe : NetMessage
	{
		public GUID LoginNotificationGuid;

		public LoginNotificationAcknowledged_ClFe()
		{
			EMessage = EMessage.LoginNotification;
		}

		public LoginNotificationAcknowledged_ClFe(GUID loginNotificationGuid) : this()
		{
			LoginNotificationGuid = loginNotificationGuid;
		}
	}
}
