// Stand-in for Steamworks.NET (the Steam client API): Steam is not running here, so no user is logged on and no callback fires.
namespace Steamworks
{
	/// <summary>The Steam API's state; it never initializes without the Steam client.</summary>
	public static class SteamManager
	{
		public static bool Initialized
		{
			get { return false; }
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
	}

	public static class SteamUser
	{
		public static bool BLoggedOn()
		{
			return false;
		}

		public static CSteamID GetSteamID()
		{
			return default(CSteamID);
		}
	}

	public static class SteamUtils
	{
		public static bool IsOverlayEnabled()
		{
			return false;
		}
	}

	public static class SteamApps
	{
		public static string GetCurrentGameLanguage()
		{
			return "english";
		}
	}

	/// <summary>Sent when the Steam overlay opens or closes.</summary>
	public struct GameOverlayActivated_t
	{
	}

	/// <summary>Sent when the player authorizes (m_bAuthorized 1) or declines a purchase in the Steam overlay.</summary>
	public struct MicroTxnAuthorizationResponse_t
	{
		public ulong m_ulOrderID;
		public byte m_bAuthorized;
	}

	/// <summary>A handler of one kind of Steam callback, kept while the object lives.</summary>
	public class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate func;

		private Callback(DispatchDelegate func)
		{
			this.func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			return new Callback<T>(func);
		}
	}
}
