using System;

namespace BrisaTec.Ccg
{
	/// <summary>Logs in with the token remembered from the last login.</summary>
	[Serializable]
	public class LoginWithTokenMessage : NetMessage
	{
		public DBID AccountId;
		public string LoginToken;
		public string Platform;

		public LoginWithTokenMessage()
		{
			EMessage = EMessage.LoginWithToken;
		}

		public LoginWithTokenMessage(DBID accountId, string loginToken, string platform) : this()
		{
			AccountId = accountId;
			LoginToken = loginToken;
			Platform = platform;
		}
	}
}
