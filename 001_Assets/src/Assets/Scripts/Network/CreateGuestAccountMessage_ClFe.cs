using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks the server for a new guest account.</summary>
	[Serializable]
	public class CreateGuestAccountMessage_ClFe : NetMessage
	{
		public CreateGuestAccountMessage_ClFe()
		{
			EMessage = EMessage.CreateGuestAccount;
		}

		public CreateGuestAccountMessage_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
