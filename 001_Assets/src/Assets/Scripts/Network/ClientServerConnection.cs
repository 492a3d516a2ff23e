using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrisaTec.Util;
using Newtonsoft.Json.Linq;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The client's connection to the game server: a TCP stream (TLS when the URI's scheme ends in "secure") that carries
	/// one JSON frame a line, {"Seq":n,"Type":"class name","Message":{...}}, Seq 0 for an unreliable message.
	/// Connecting and reading run in the background; the main thread polls IsConnected, IsClosed and ReceiveMessage.
	/// </summary>
	public class ClientServerConnection
	{
		public enum ConnectResult
		{
			Pending,
			BadURI,
		}

		/// <summary>A message received, with its sequence number (0 for an unreliable one).</summary>
		public struct MessageDesc
		{
			public NetMessage Message;
			public uint Seq;
		}

		private static readonly MethodInfo parseMethod = typeof(Json).GetMethods()
			.First(m => m.Name == nameof(Json.Parse) && m.GetParameters().Length == 3);

		private readonly Json.OptionFlags jsonFlags;
		private readonly object sendLock = new object();
		private readonly System.Collections.Concurrent.ConcurrentQueue<string> received = new System.Collections.Concurrent.ConcurrentQueue<string>();
		private TcpClient tcpClient;
		private Stream stream;
		private volatile bool connected;
		private volatile bool closed = true;
		/// <summary>Counts the connections made, so that a closed one's reader never touches the next one.</summary>
		private volatile int generation;

		public AddressFamily? PreferredAddressFamily;
		public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);
		/// <summary>A test of reconnection: no connection is made before this time (UTC).</summary>
		public static DateTime DebugDelayConnectUntilTime = DateTime.MinValue;

		public ClientServerConnection(Json.OptionFlags jsonFlags)
		{
			this.jsonFlags = jsonFlags;
		}

		/// <summary>The address family of the connection made (Unspecified before it is made).</summary>
		public AddressFamily AddressFamily { get; private set; } = AddressFamily.Unspecified;

		public bool IsConnected
		{
			get { return connected && !closed; }
		}

		public bool IsClosed
		{
			get { return closed && received.IsEmpty; }
		}

		/// <summary>Starts connecting to the server; BadURI when the uri names no host and port.</summary>
		public ConnectResult Connect(string uri, RemoteCertificateValidationCallback validateCertificate)
		{
			if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri parsed) || string.IsNullOrEmpty(parsed.Host) || parsed.Port <= 0)
			{
				return ConnectResult.BadURI;
			}
			Close();
			int current = ++generation;
			closed = false;
			bool secure = parsed.Scheme.EndsWith("secure", StringComparison.OrdinalIgnoreCase);
			Task.Run(() => run(current, parsed.Host, parsed.Port, secure, validateCertificate));
			return ConnectResult.Pending;
		}

		private void run(int current, string host, int port, bool secure, RemoteCertificateValidationCallback validateCertificate)
		{
			try
			{
				var client = PreferredAddressFamily.HasValue ? new TcpClient(PreferredAddressFamily.Value) : new TcpClient();
				if (current != generation)
				{
					client.Close();
					return;
				}
				tcpClient = client;
				TimeSpan delay = DebugDelayConnectUntilTime - DateTime.UtcNow;
				if (delay > TimeSpan.Zero)
				{
					Thread.Sleep(delay);
				}
				if (!client.ConnectAsync(host, port).Wait(ConnectTimeout))
				{
					throw new TimeoutException("Connect timed out");
				}
				Stream netStream = client.GetStream();
				if (secure)
				{
					var ssl = new SslStream(netStream, false, validateCertificate);
					ssl.AuthenticateAsClient(host);
					netStream = ssl;
				}
				stream = netStream;
				// the family of the address reached (a dual-mode socket is IPv6 even when it reaches an IPv4 address)
				IPAddress remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
				AddressFamily = remote.IsIPv4MappedToIPv6 ? AddressFamily.InterNetwork : remote.AddressFamily;
				connected = true;

				using (var reader = new StreamReader(netStream, new UTF8Encoding(false)))
				{
					string line;
					while (!closed && current == generation && (line = reader.ReadLine()) != null)
					{
						if (line.Length > 0)
						{
							received.Enqueue(line);
						}
					}
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is TimeoutException || e is AggregateException || e is ObjectDisposedException || e is System.Security.Authentication.AuthenticationException)
			{
				if (!closed && current == generation)
				{
					XDebug.Log($"ClientServerConnection: {e.GetBaseException().Message}");
				}
			}
			finally
			{
				if (current == generation)
				{
					connected = false;
					closed = true;
				}
			}
		}

		/// <summary>The next message received; a MessageDesc with no message when none is waiting.</summary>
		public MessageDesc ReceiveMessage()
		{
			while (received.TryDequeue(out string line))
			{
				if (TryParseFrame(line, jsonFlags, out MessageDesc desc))
				{
					return desc;
				}
			}
			return default(MessageDesc);
		}

		/// <summary>Reads a frame (a line) into its message and sequence number; false, with a warning, for a bad one.</summary>
		public static bool TryParseFrame(string line, Json.OptionFlags jsonFlags, out MessageDesc desc)
		{
			desc = default(MessageDesc);
			try
			{
				JObject frame = JObject.Parse(line);
				Type type = typeof(NetMessage).Assembly.GetType((string)frame["Type"] ?? "");
				if (type == null || !typeof(NetMessage).IsAssignableFrom(type))
				{
					XDebug.LogWarning($"ClientServerConnection: unknown message type {frame["Type"]}");
					return false;
				}
				var args = new object[] { frame["Message"]?.ToString(Newtonsoft.Json.Formatting.None), null, jsonFlags };
				if (!(bool)parseMethod.MakeGenericMethod(type).Invoke(null, args))
				{
					return false;
				}
				desc.Message = (NetMessage)args[1];
				desc.Seq = (uint?)frame["Seq"] ?? 0;
				return desc.Message != null;
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				XDebug.LogWarning($"ClientServerConnection: bad frame: {e.Message}");
				return false;
			}
		}

		/// <summary>Sends the message with its reliable sequence number (NetMessageReliableBuffer numbers them).</summary>
		public bool Send(uint seq, NetMessage message)
		{
			if (!XDebug.Verify(message != null) || !IsConnected)
			{
				return false;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(WriteFrame(seq, message, jsonFlags));
			try
			{
				lock (sendLock)
				{
					Stream s = stream;
					if (s == null)
					{
						return false;
					}
					s.Write(bytes, 0, bytes.Length);
					s.Flush();
				}
				return true;
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				XDebug.Log($"ClientServerConnection: send failed: {e.Message}");
				Close();
				return false;
			}
		}

		/// <summary>The frame of the message with its sequence number, ending in a newline.</summary>
		public static string WriteFrame(uint seq, NetMessage message, Json.OptionFlags jsonFlags)
		{
			var frame = new JObject
			{
				["Seq"] = seq,
				["Type"] = message.GetType().FullName,
				["Message"] = JToken.Parse(Json.Write(message, jsonFlags)),
			};
			return frame.ToString(Newtonsoft.Json.Formatting.None) + "\n";
		}

		public bool SendUnreliable(NetMessage message)
		{
			return Send(0, message);
		}

		/// <summary>Closes the connection; with dropReceived, the messages received and not yet read are dropped too.</summary>
		public void Close(bool dropReceived = false)
		{
			++generation;
			closed = true;
			connected = false;
			if (dropReceived)
			{
				while (received.TryDequeue(out _))
				{
				}
			}
			tcpClient?.Close();
			tcpClient = null;
			stream = null;
		}
	}
}
