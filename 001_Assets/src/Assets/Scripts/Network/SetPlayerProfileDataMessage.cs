using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's new portrait; sent to ask for it and sent back once it is set.</summary>
	[Serializable]
	public class SetPlayerProfileDataMessage : NetMessage
	{
		public GUID Portrait;

		public SetPlayerProfileDataMessage()
		{
			EMessage = EMessage.SetPlayerProfileData;
		}

		public SetPlayerProfileDataMessage(ulong id = 0, GUID playerData = default(GUID)) : this()
		{
			Token = id;
			Portrait = playerData;
		}
	}
}
