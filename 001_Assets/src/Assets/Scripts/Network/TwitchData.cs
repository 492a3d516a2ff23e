using System;

namespace BrisaTec.Ccg
{
	/// <summary>The Twitch account linked to the player, and the access token the overlay posts with.</summary>
	public class TwitchData
	{
		public string Id;
		public string Login;
		public string DisplayName;
		public string Email;
		public string AccessToken;
		public DateTime AccessTokenExpiry;
		public string RefreshToken;

		public TwitchData(string id, string login, string displayName, string email, string accessToken, DateTime accessTokenExpiry, string refreshToken)
		{
			Id = id;
			Login = login;
			DisplayName = displayName;
			Email = email;
			AccessToken = accessToken;
			AccessTokenExpiry = accessTokenExpiry;
			RefreshToken = refreshToken;
		}
	}
}
