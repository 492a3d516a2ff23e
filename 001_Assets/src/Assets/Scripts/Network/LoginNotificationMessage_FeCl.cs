using System;

namespace BrisaTec.Ccg
{
	/// <summary>The last notice shown to the player at login.</summary>
	[Serializable]
	public class LoginNotificationMessage_FeCl : NetMessage
	{
		public GUID LoginNotificationDataGuid;

		public LoginNotificationMessage_FeCl()
		{
			EMessage = EMessage.LoginNotification;
		}
	}
}
