using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Handlers of server messages by kind: each message received is handed to every handler of its EMessage.</summary>
	public class MessageResponseTable
	{
		private readonly Dictionary<EMessage, List<Action<NetMessage>>> handlers = new Dictionary<EMessage, List<Action<NetMessage>>>();

		public void Register(EMessage eMessage, Action<NetMessage> handler)
		{
			if (!XDebug.Verify(handler != null))
			{
				return;
			}
			if (!handlers.TryGetValue(eMessage, out var list))
			{
				list = new List<Action<NetMessage>>();
				handlers.Add(eMessage, list);
			}
			list.Add(handler);
		}

		public void Unregister(EMessage eMessage, Action<NetMessage> handler)
		{
			if (handlers.TryGetValue(eMessage, out var list))
			{
				list.Remove(handler);
			}
		}

		public void Activate(NetMessage message)
		{
			if (!XDebug.Verify(message != null))
			{
				return;
			}
			if (handlers.TryGetValue(message.EMessage, out var list))
			{
				// A handler may register or unregister handlers while it runs.
				foreach (var handler in list.ToArray())
				{
					handler(message);
				}
			}
		}
	}
}
