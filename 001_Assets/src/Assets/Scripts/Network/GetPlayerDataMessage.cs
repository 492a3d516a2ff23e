using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the player's data.</summary>
	[Serializable]
	public class GetPlayerDataMessage : NetMessage
	{
		public GetPlayerDataMessage()
		{
			EMessage = EMessage.GetPlayerData;
		}
	}
}
