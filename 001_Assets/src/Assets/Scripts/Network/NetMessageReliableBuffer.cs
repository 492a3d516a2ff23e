using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Numbers the reliable messages sent to the server and keeps them until the server acknowledges them (SeqAckMessage),
	/// so that they can be sent again after a reconnect; checks that the server's reliable messages arrive in order.
	/// Sequence number 0 marks an unreliable message.
	/// </summary>
	public class NetMessageReliableBuffer
	{
		private struct SentMessage
		{
			public uint Seq;
			public NetMessage Message;
		}

		private readonly List<SentMessage> unacknowledged = new List<SentMessage>();
		private uint lastSentSeq;

		/// <summary>The sequence number of the last reliable message received from the server.</summary>
		public uint LastRecvSeq { get; private set; }

		/// <summary>Sends the message with the next sequence number and keeps it until the server acknowledges it.</summary>
		public void Send<T>(T connection, NetMessage message) where T : ClientServerConnection
		{
			++lastSentSeq;
			unacknowledged.Add(new SentMessage { Seq = lastSentSeq, Message = message });
			connection.Send(lastSentSeq, message);
		}

		/// <summary>False when a reliable message from the server is out of sequence (one was lost or repeated).</summary>
		public bool ProcessReceivedMessageSeq(ClientServerConnection connection, uint seq)
		{
			if (seq == 0)
			{
				return true;
			}
			if (seq != LastRecvSeq + 1)
			{
				XDebug.LogWarning($"NetMessageReliableBuffer: received seq {seq}, expected {LastRecvSeq + 1}");
				return false;
			}
			LastRecvSeq = seq;
			return true;
		}

		public bool Receive(SeqAckMessage message)
		{
			if (!XDebug.Verify(message != null))
			{
				return false;
			}
			return RemoveAcknowledgedReliableMessages(message.AckSeq);
		}

		/// <summary>Forgets the messages up to and including ackSeq; false if the server acknowledges one never sent.</summary>
		public bool RemoveAcknowledgedReliableMessages(uint ackSeq)
		{
			if (ackSeq > lastSentSeq)
			{
				XDebug.LogWarning($"NetMessageReliableBuffer: ack {ackSeq} of a message never sent (last sent {lastSentSeq})");
				return false;
			}
			unacknowledged.RemoveAll(sent => sent.Seq <= ackSeq);
			return true;
		}

		public void ResendUnacknowledgedMessages<T>(T connection) where T : ClientServerConnection
		{
			foreach (var sent in unacknowledged)
			{
				connection.Send(sent.Seq, sent.Message);
			}
		}
	}
}
