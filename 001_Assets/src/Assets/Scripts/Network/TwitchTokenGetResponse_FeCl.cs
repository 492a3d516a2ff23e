using System;

namespace BrisaTec.Ccg
{
	/// <summary>The Twitch account linked (no id if none is) and an access token with how long it lasts.</summary>
	[Serializable]
	public class TwitchTokenGetResponse_FeCl : NetMessage
	{
		public string Id;
		public string AccessToken;
		public TimeSpan Expiry;

		public TwitchTokenGetResponse_FeCl()
		{
			EMessage = EMessage.GetTwitchToken;
		}
	}
}
