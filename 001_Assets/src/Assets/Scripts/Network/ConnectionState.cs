namespace BrisaTec.Ccg
{
	/// <summary>Where the client is in connecting and logging in to the game server (or StandAlone, with no server).</summary>
	public enum ConnectionState
	{
		None,
		StandAlone,
		Connecting,
		Connected,
		SendingHello,
		ReceivedHelloResponse,
		LoggingIn,
		LoggingInTFA,
		LoggingInReconnect,
		LoggedIn,
		Reconnecting,
		ConnectFailed,
		LoggedOut,
	}
}
