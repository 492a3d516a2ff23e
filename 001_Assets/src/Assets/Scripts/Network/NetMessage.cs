using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The base of every message between the client and the game server (the *_ClFe requests, the *_FeCl answers and
	/// notices, the *Message classes): which message it is (EMessage) and the token of the request it answers (Token,
	/// 0 for a message that answers no request). Derived classes add their data as public fields, which the game's
	/// JSON writes and reads.
	/// </summary>
	public class NetMessage
	{
		[SerializeToJson]
		private EMessage eMessage;

		[SerializeToJson]
		private ulong token;

		public EMessage EMessage
		{
			get { return eMessage; }
		}

		public ulong Token
		{
			get { return token; }
		}

		protected NetMessage()
		{
		}

		public NetMessage(EMessage eMessage, ulong token = 0)
		{
			this.eMessage = eMessage;
			this.token = token;
		}

		public override string ToString()
		{
			return string.Format("{0}({1}, token {2})", GetType().Name, eMessage, token);
		}
	}
}
