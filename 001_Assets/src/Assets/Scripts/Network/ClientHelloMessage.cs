/*
 * Opens the exchange with the server by sending the client's Version string under EMessage.Hello.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The client's greeting, with its version.</summary>
	[Serializable]
	public class ClientHelloMessage : NetMessage
	{
		public string Version;

		public ClientHelloMessage()
		{
			EMessage = EMessage.Hello;
		}

		public ClientHelloMessage(ulong token, string version) : this()
		{
			Token = token;
			Version = version;
		}
	}
}
