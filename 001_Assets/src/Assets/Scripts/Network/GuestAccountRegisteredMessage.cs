using System;

namespace BrisaTec.Ccg
{
	/// <summary>The guest account was made a registered one.</summary>
	[Serializable]
	public class GuestAccountRegisteredMessage : NetMessage
	{
		public GuestAccountRegisteredMessage()
		{
			EMessage = EMessage.GuestAccountRegistered;
		}
	}
}
