/*
 * Asks to log out; it carries no data beyond EMessage.Logout.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Logs out.</summary>
	[Serializable]
	public class LogoutMessage : NetMessage
	{
		public LogoutMessage()
		{
			EMessage = EMessage.Logout;
		}
	}
}
