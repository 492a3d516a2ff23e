// The game server's stand-in (not the real server rebuilt): its connections. It listens on this machine at the address
// it is given, serves TLS with a certificate of its own (localhost.pem, which the run trusts through the machine's trust
// settings) and speaks ClientServerConnection's frames: one JSON frame a line, the reliable messages numbered in order
// each way (one sent again is dropped; each is acknowledged with a SeqAckMessage), a reply with its request's token.
// A signed-in player's session outlives a dropped connection: logged in again with its reconnect token, the client gets
// the messages it missed. The messages are handled one at a time, on the server's own thread. Its files (the game data
// backups that the game's code writes) are kept in a folder of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private const Json.OptionFlags JsonFlags = Json.OptionFlags.DoNotMask | Json.OptionFlags.Transmit;

		private readonly TcpListener listener;
		private readonly X509Certificate2 certificate;
		private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		private readonly Dictionary<Type, Action<Session, NetMessage>> handlers = new Dictionary<Type, Action<Session, NetMessage>>();
		private readonly List<Connection> connections = new List<Connection>();

		/// <summary>The port listened on (a free one when the address names port 0).</summary>
		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		/// <summary>Starts listening at the address, "host:port", and the website's stand-in at its URL.</summary>
		public static GameServer Start(string address, string websiteUrl)
		{
			// the files that the game's code writes (game data backups under Backup/, ...) go to a folder of the stand-in's
			// own: a client on this machine writes its own under the default one
			FileSystem.PersistentDataPath = UnityEngine.Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgGameServer");
			var server = new GameServer(address);
			server.listener.Start();
			server.startWebsite(websiteUrl, address.Substring(0, address.LastIndexOf(':')));
			new Thread(server.handleWork) { IsBackground = true, Name = "GameServer" }.Start();
			Task.Run(server.accept);
			XDebug.Log("GameServer: listening on {0}:{1}", ((IPEndPoint)server.listener.LocalEndpoint).Address, server.Port);
			return server;
		}

		private GameServer(string address)
		{
			int colon = address.LastIndexOf(':');
			IPAddress host = Dns.GetHostAddresses(address.Substring(0, colon)).First(a => a.AddressFamily == AddressFamily.InterNetwork);
			listener = new TcpListener(host, int.Parse(address.Substring(colon + 1)));
			string folder = AppContext.BaseDirectory;
			certificate = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "localhost.pem"), Path.Combine(folder, "localhost.key"));
			registerAccounts();
			registerGames();
			registerMatchmaking();
			registerRanked();
			registerSocial();
			registerPlayerThings();
			registerRuns();
			registerCrucible();
		}

		/// <summary>Stops listening and closes every connection.</summary>
		public void Stop()
		{
			listener.Stop();
			website.Close();
			work.Add(() =>
			{
				foreach (var connection in connections.ToList())
				{
					connection.Close();
				}
				work.CompleteAdding();
			});
		}

		/// <summary>Answers the message of that class with the handler; one that needs a signed-in player is refused without one.</summary>
		private void On<T>(Action<Session, T> handle, bool signedIn = true) where T : NetMessage
		{
			handlers[typeof(T)] = (session, message) =>
			{
				if (signedIn && session.Account == null)
				{
					session.Reply(message, new ErrorMessage(message.Token, "ErrorNotLoggedIn"));
					return;
				}
				handle(session, (T)message);
			};
		}

		private async Task accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await listener.AcceptTcpClientAsync();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					return;
				}
				_ = Task.Run(() => serve(client));
			}
		}

		// Reads the connection's frames and hands each to the server's thread.
		private void serve(TcpClient client)
		{
			var connection = new Connection(client);
			try
			{
				var tls = new SslStream(client.GetStream(), false);
				tls.AuthenticateAsServer(certificate);
				connection.Stream = tls;
				post(() => connections.Add(connection));
				using (var reader = new StreamReader(tls, new UTF8Encoding(false)))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						ClientServerConnection.MessageDesc desc;
						if (ClientServerConnection.TryParseFrame(line, JsonFlags, out desc))
						{
							post(() => receive(connection, desc));
						}
					}
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is System.Security.Authentication.AuthenticationException)
			{
			}
			finally
			{
				connection.Close();
				post(() => closed(connection));
			}
		}

		private void post(Action action)
		{
			if (!work.IsAddingCompleted)
			{
				try
				{
					work.Add(action);
				}
				catch (InvalidOperationException)
				{
				}
			}
		}

		private void handleWork()
		{
			foreach (Action action in work.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					XDebug.LogError("GameServer: {0}", e);
				}
			}
		}

		private void receive(Connection connection, ClientServerConnection.MessageDesc desc)
		{
			Session session = connection.Session;
			if (desc.Seq != 0)
			{
				if (desc.Seq <= session.ReceivedSeq)
				{
					return;
				}
				session.ReceivedSeq = desc.Seq;
				session.SendUnreliable(new SeqAckMessage { AckSeq = desc.Seq });
			}
			Action<Session, NetMessage> handle;
			if (handlers.TryGetValue(desc.Message.GetType(), out handle))
			{
				handle(session, desc.Message);
			}
			else
			{
				XDebug.LogWarning("GameServer: no answer to {0}", desc.Message);
			}
		}

		private void closed(Connection connection)
		{
			connections.Remove(connection);
			if (connection.Session.Connection == connection)
			{
				connection.Session.Connection = null;
			}
		}

		/// <summary>A client's connection: the frames written to it, and the session it serves.</summary>
		private class Connection
		{
			private readonly TcpClient client;
			private readonly object writeLock = new object();
			public Stream Stream;
			public Session Session;

			public Connection(TcpClient client)
			{
				this.client = client;
				Session = new Session { Connection = this };
			}

			public void Write(uint seq, NetMessage message)
			{
				byte[] frame = Encoding.UTF8.GetBytes(ClientServerConnection.WriteFrame(seq, message, JsonFlags));
				try
				{
					lock (writeLock)
					{
						Stream.Write(frame, 0, frame.Length);
						Stream.Flush();
					}
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException)
				{
				}
			}

			public void Close()
			{
				client.Close();
			}
		}

		/// <summary>
		/// What the server and a client have said to each other: the reliable messages' numbers each way and the ones sent
		/// (kept until the client says, reconnecting, that it has them); once signed in, the player's account.
		/// </summary>
		private class Session
		{
			private readonly List<KeyValuePair<uint, NetMessage>> sent = new List<KeyValuePair<uint, NetMessage>>();
			private uint sentSeq;
			public Connection Connection;
			public Account Account;
			public ulong ReconnectToken;
			public uint ReceivedSeq;

			public void Send(NetMessage message)
			{
				++sentSeq;
				sent.Add(new KeyValuePair<uint, NetMessage>(sentSeq, message));
				Connection?.Write(sentSeq, message);
			}

			public void SendUnreliable(NetMessage message)
			{
				Connection?.Write(0, message);
			}

			/// <summary>Sends the answer to the request, with its token.</summary>
			public void Reply(NetMessage request, NetMessage reply)
			{
				typeof(NetMessage).GetProperty(nameof(NetMessage.Token)).SetValue(reply, request.Token);
				Send(reply);
			}

			/// <summary>Sends again the messages after the last one that the client has.</summary>
			public void ResendAfter(uint lastReceived)
			{
				sent.RemoveAll(entry => entry.Key <= lastReceived);
				foreach (var entry in sent)
				{
					Connection.Write(entry.Key, entry.Value);
				}
			}
		}
	}
}
