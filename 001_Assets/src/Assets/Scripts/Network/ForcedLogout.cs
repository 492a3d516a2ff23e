using System;

namespace BrisaTec.Ccg
{
	/// <summary>The server logged the player out (the account logged in elsewhere).</summary>
	[Serializable]
	public class ForcedLogout : NetMessage
	{
		public ForcedLogout()
		{
			EMessage = EMessage.ForcedLogout;
		}
	}
}
