namespace BrisaTec.Util
{
	/// <summary>Network addresses.</summary>
	public static class Network
	{
		/// <summary>The server's URL: the format (e.g. "scheme://{0}/ws/") with the server's "host:port" address put in.</summary>
		public static string GetServerUrl(string format, string serverAddress)
		{
			return string.Format(format, serverAddress);
		}
	}
}
