using System;

namespace BrisaTec.Ccg
{
	/// <summary>Registers a Rhino account and links it to the account.</summary>
	[Serializable]
	public class LinkRegisterRhinoAccount_ClFe : NetMessage
	{
		public string Email;
		public string Password;

		public LinkRegisterRhinoAccount_ClFe()
		{
			EMessage = EMessage.LinkRegisterRhinoAccount;
		}

		public LinkRegisterRhinoAccount_ClFe(ulong id, string email, string password) : this()
		{
			Token = id;
			Email = email;
			Password = password;
		}
	}
}
