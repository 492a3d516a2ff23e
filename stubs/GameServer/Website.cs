// The stand-in of the maker's account website (SiteConfig.json's WebsiteUrl), a sign-in service, not the real site
// rebuilt: a plain HTTP listener on this machine beside the game server's. It serves the site config (the game server's
// address and its own, /SiteConfig) and registering in game (/Account/RegisterJsonGame): a registered account's email,
// name and password are kept with the game server's accounts (Accounts.cs signs it in), and the answer gives its id and
// game login token. A registration is refused with the website's lists of errors by field, as the register panel reads
// them: a used email, a password and confirmation that differ, the terms not agreed. No email is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private HttpListener website;
		private string frontendServerAddress;

		/// <summary>The website's base URL (on a free port when the URL given names port 0).</summary>
		public string WebsiteUrl { get; private set; }

		private void startWebsite(string url, string serverHost)
		{
			var uri = new Uri(url);
			int port = uri.Port;
			if (port == 0)
			{
				var free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
			}
			WebsiteUrl = uri.Scheme + "://" + uri.Host + ":" + port;
			frontendServerAddress = serverHost + ":" + Port;
			website = new HttpListener();
			website.Prefixes.Add(WebsiteUrl + "/");
			website.Start();
			Task.Run(serveWebsite);
			XDebug.Log("GameServer: website on {0}", WebsiteUrl);
		}

		// Hands each request to the server's thread.
		private async Task serveWebsite()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await website.GetContextAsync();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
				{
					return;
				}
				post(() => answerWebsite(context));
			}
		}

		private void answerWebsite(HttpListenerContext context)
		{
			int status = 200;
			string body = string.Empty;
			switch (context.Request.Url.AbsolutePath)
			{
				case "/SiteConfig":
					body = Json.Write(new SiteConfig { FrontendServerAddress = frontendServerAddress, WebsiteUrl = WebsiteUrl });
					break;
				case "/Account/RegisterJsonGame":
					body = register(new StreamReader(context.Request.InputStream).ReadToEnd(), out status);
					break;
				default:
					status = 404;
					break;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		// The register panel's fields: a new account signed in with its token, or each field's errors (400): an empty email,
		// player name or password, a used email, a confirmation that differs, the terms not agreed.
		private string register(string request, out int status)
		{
			Json.Parse(request, out Dictionary<string, object> fields, out string error);
			Json.TryGetValue(fields, "email", out string email, out error);
			Json.TryGetValue(fields, "userName", out string name, out error);
			Json.TryGetValue(fields, "password", out string password, out error);
			Json.TryGetValue(fields, "passwordConfirm", out string passwordConfirm, out error);
			Json.TryGetValue(fields, "agreeTosEula", out bool agreed, out error);
			var errors = new Dictionary<string, object>();
			foreach (var (field, value, missing) in new[] { ("email", email, "Enter an email."), ("userName", name, "Enter a player name."), ("password", password, "Enter a password.") })
			{
				if (string.IsNullOrEmpty(value))
				{
					errors[field] = new List<object> { missing };
				}
			}
			if (accountOfEmail(email) != null)
			{
				errors["email"] = new List<object> { "This email is already registered." };
			}
			if (password != passwordConfirm)
			{
				errors["passwordConfirm"] = new List<object> { "The password and its confirmation differ." };
			}
			if (!agreed)
			{
				errors["agreeTosEula"] = new List<object> { "Agree to the terms of service and privacy policy to register." };
			}
			if (errors.Count > 0)
			{
				status = 400;
				return Json.Write(new Dictionary<string, object> { { "errors", errors } });
			}
			Account account = newAccount(name);
			registerOnWebsite(account, email, password);
			XDebug.Log("GameServer: new account {0} [{1}] registered on the website", account.Data.AccountId, name);
			status = 200;
			return Json.Write(new Dictionary<string, object> { { "userDataBasic", new Dictionary<string, object> { { "id", account.Data.AccountId.ToString() }, { "gameLoginToken", account.LoginToken } } } });
		}

		private void registerOnWebsite(Account account, string email, string password)
		{
			account.Data.Email = email;
			account.Password = password;
			account.LoginToken = newSecret();
		}

		// The account registered on the website with the email (none with an empty one).
		private Account accountOfEmail(string email)
		{
			return string.IsNullOrEmpty(email) ? null : accounts.Values.FirstOrDefault(account => string.Equals(account.Data.Email, email, StringComparison.OrdinalIgnoreCase));
		}
	}
}
