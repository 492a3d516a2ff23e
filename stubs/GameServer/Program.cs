// The game server's stand-in as a program: it listens at the address that the game's site config names
// (SiteConfig.json's FrontendServerAddress), and the website's stand-in at its WebsiteUrl, until it is stopped.
using System.Threading;

namespace BrisaTec.Ccg.ServerStandIn
{
	public static class Program
	{
		public static int Main()
		{
			GameServer.Start(SiteConfig.Instance.FrontendServerAddress, SiteConfig.Instance.WebsiteUrl);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
