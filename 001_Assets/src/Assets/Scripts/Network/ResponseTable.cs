using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The callbacks waiting for the answers to the client's requests, by token: a request registers its callback under
	/// the token it sends, and the message that comes back with that token activates it once. A callback registered
	/// for a MonoBehaviour is dropped without a call when that behaviour has been destroyed.
	/// </summary>
	public class ResponseTable
	{
		/// <summary>What a callback is told besides the message: the token and when the request was registered (ms).</summary>
		public struct CallbackContext
		{
			public readonly ulong Token;
			public readonly long IssueTime;

			public CallbackContext(ulong token, long issueTime)
			{
				Token = token;
				IssueTime = issueTime;
			}
		}

		private class Entry
		{
			public MonoBehaviour Owner;
			public bool HasOwner;
			public Action<NetMessage, CallbackContext> Callback;
			public long IssueTime;
		}

		private readonly Dictionary<ulong, Entry> entries = new Dictionary<ulong, Entry>();
		private ulong lastToken;

		/// <summary>A token that no waiting callback holds, for a request to send.</summary>
		public ulong NewToken()
		{
			do
			{
				++lastToken;
			}
			while (lastToken == 0 || entries.ContainsKey(lastToken));
			return lastToken;
		}

		/// <summary>Registers a callback under a new token and returns the token.</summary>
		public ulong Register(MonoBehaviour owner, Action<NetMessage, CallbackContext> callback)
		{
			ulong token = NewToken();
			Register(owner, token, callback);
			return token;
		}

		/// <summary>Registers a callback under a token the caller holds (replacing what waited under it).</summary>
		public void Register(MonoBehaviour owner, ulong token, Action<NetMessage, CallbackContext> callback)
		{
			if (!XDebug.Verify(token != 0 && callback != null, "ResponseTable.Register: token {0}", token))
			{
				return;
			}
			entries[token] = new Entry { Owner = owner, HasOwner = !ReferenceEquals(owner, null), Callback = callback, IssueTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
		}

		public bool Unregister(ulong token)
		{
			return entries.Remove(token);
		}

		/// <summary>
		/// Calls (and removes) the callback waiting for the message's token. isRequested tells whether one waited;
		/// the result is an error text, or null.
		/// </summary>
		public string Activate(NetMessage message, out bool isRequested)
		{
			isRequested = false;
			if (message == null)
			{
				return "ResponseTable.Activate: no message";
			}
			Entry entry;
			if (!entries.TryGetValue(message.Token, out entry))
			{
				return null;
			}
			entries.Remove(message.Token);
			isRequested = true;
			if (entry.HasOwner && entry.Owner == null)
			{
				return string.Format("ResponseTable.Activate: the owner of {0} is gone", message);
			}
			entry.Callback(message, new CallbackContext(message.Token, entry.IssueTime));
			return null;
		}
	}
}
