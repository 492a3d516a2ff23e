using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The client's connection settings, read from Resources/GameData/ClientSettings.json: where the site config is fetched, and how long a connect may take.</summary>
	[Serializable]
	public class ClientSettings : ISingleton
	{
		public string SiteConfigUrl;
		public long ConnectTimeoutMs;

		public ISingleton Init()
		{
			return Json.FromJsonResouceFile<ClientSettings>("ClientSettings") ?? this;
		}
	}
}
