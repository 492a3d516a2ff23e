using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Where the game's servers and website are. The client fetches it from the site config URL (ServerInstance); until
	/// then, and when it plays stand-alone, Instance is the one shipped in Resources/GameData/SiteConfig.json.
	/// </summary>
	[Serializable]
	public class SiteConfig
	{
		private static SiteConfig localInstance;

		/// <summary>The site config fetched from the server; null until it is.</summary>
		public static SiteConfig ServerInstance;

		/// <summary>The front end server to connect to, as host:port.</summary>
		public string FrontendServerAddress;

		/// <summary>The base URL of the game's website.</summary>
		public string WebsiteUrl;

		public static SiteConfig Instance
		{
			get
			{
				if (ServerInstance != null)
				{
					return ServerInstance;
				}
				if (localInstance == null)
				{
					localInstance = Json.FromJsonResouceFile<SiteConfig>("SiteConfig");
				}
				return localInstance;
			}
		}

		/// <summary>The URL of a page of the website (path like "/ClosedBeta").</summary>
		public string GetWebsiteUrl(string path)
		{
			return HttpUtil.JoinPath(WebsiteUrl, path);
		}
	}
}
