using System;

namespace BrisaTec.Ccg
{
	/// <summary>The sequence number of the last reliable message the server got.</summary>
	[Serializable]
	public class SeqAckMessage : NetMessage
	{
		public uint AckSeq;

		public SeqAckMessage()
		{
			EMessage = EMessage.SeqAck;
		}
	}
}
