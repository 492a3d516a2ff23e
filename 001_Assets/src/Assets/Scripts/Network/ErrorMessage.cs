using System;

namespace BrisaTec.Ccg
{
	/// <summary>A request failed: the error's string table key.</summary>
	[Serializable]
	public class ErrorMessage : NetMessage
	{
		public string Error;

		public ErrorMessage()
		{
			EMessage = EMessage.Error;
		}

		/// <summary>The answer to the request of that token.</summary>
		public ErrorMessage(ulong token, string error) : this()
		{
			Token = token;
			Error = error;
		}
	}
}
