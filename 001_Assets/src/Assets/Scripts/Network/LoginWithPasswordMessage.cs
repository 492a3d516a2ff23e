using System;

namespace BrisaTec.Ccg
{
	/// <summary>Logs in with an email and password (the password's UTF-8 bytes), asking for a token to log in with next time when RememberMe.</summary>
	[Serializable]
	public class LoginWithPasswordMessage : NetMessage
	{
		public string Email;
		public byte[] Password;
		public bool RememberMe;
		public string Platform;

		public LoginWithPasswordMessage()
		{
			EMessage = EMessage.LoginWithPassword;
		}

		public LoginWithPasswordMessage(string email, byte[] password, bool rememberMe, string platform) : this()
		{
			Email = email;
			Password = password;
			RememberMe = rememberMe;
			Platform = platform;
		}
	}
}
