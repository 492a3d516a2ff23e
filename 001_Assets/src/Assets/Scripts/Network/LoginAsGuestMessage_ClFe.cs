/*
 * Carries a guest account's id and password under EMessage.LoginAsGuest; the full constructor
 * chains to the parameterless one, so EMessage is set first.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Logs in to a guest account.</summary>
	[Serializable]
	public class LoginAsGuestMessage_ClFe : NetMessage
	{
		public DBID AccountId;
		public string Password;

		public LoginAsGuestMessage_ClFe()
		{
			EMessage = EMessage.LoginAsGuest;
		}

		public LoginAsGuestMessage_ClFe(ulong token, DBID accountId, string password) : this()
		{
			Token = token;
			AccountId = accountId;
			Password = password;
		}
	}
}
