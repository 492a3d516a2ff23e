using System;

namespace BrisaTec.Ccg
{
	/// <summary>The answer to a login: "Login OK", "Login TFA", "Login InvalidToken" or another result.</summary>
	[Serializable]
	public class LoginResponseMessage : NetMessage
	{
		public string Result;
		public DBID Id;
		public string Name;
		public GUID Portrait;
		public ulong ReconnectToken;
		public string ValidationToken;

		public LoginResponseMessage()
		{
			EMessage = EMessage.LoginResponse;
		}
	}
}
