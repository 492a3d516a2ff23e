using System;

namespace BrisaTec.Ccg
{
	/// <summary>Changes the account's email (the check mail is written in the language given).</summary>
	[Serializable]
	public class ChangeEmailMessage_ClFe : NetMessage
	{
		public string Email;
		public string Language;

		public ChangeEmailMessage_ClFe()
		{
			EMessage = EMessage.ChangeEmail;
		}

		/// <summary>
		/// Chains to this() so EMessage is ChangeEmail before Token, Email and Language are set.
		/// </summary>
		public ChangeEmailMessage_ClFe(ulong token, string email, string language) : this()
		{
			Token = token;
			Email = email;
			Language = language;
		}
	}
}
