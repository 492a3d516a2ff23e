using System;

namespace BrisaTec.Ccg
{
	/// <summary>The new guest account and the password to log in to it with.</summary>
	[Serializable]
	public class CreateGuestAccountResponseMessage_FeCl : NetMessage
	{
		public DBID AccountId;
		public string Password;

		public CreateGuestAccountResponseMessage_FeCl()
		{
			EMessage = EMessage.CreateGuestAccount;
		}
	}
}
