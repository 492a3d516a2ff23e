/*
 * Asks for the validation mail again; Language is sent with it as the caller gives it.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Sends the account's email check mail again.</summary>
	[Serializable]
	public class EmailValidation_ClFe : NetMessage
	{
		public string Language;

		public EmailValidation_ClFe()
		{
			EMessage = EMessage.EmailValidation;
		}

		public EmailValidation_ClFe(ulong token, string language) : this()
		{
			Token = token;
			Language = language;
		}
	}
}
