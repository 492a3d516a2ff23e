/*
 * Answers a request with only the Success message type and no data.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A request succeeded.</summary>
	[Serializable]
	public class SuccessMessage : NetMessage
	{
		public SuccessMessage()
		{
			EMessage = EMessage.Success;
		}
	}
}
