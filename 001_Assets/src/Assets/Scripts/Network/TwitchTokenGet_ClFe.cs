using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the access token of the Twitch account linked.</summary>
	[Serializable]
	public class TwitchTokenGet_ClFe : NetMessage
	{
		public TwitchTokenGet_ClFe()
		{
			EMessage = EMessage.GetTwitchToken;
		}

		public TwitchTokenGet_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
