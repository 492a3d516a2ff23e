/*
 * Carries the player's data under the GetPlayerData message type; the token pairs a request with
 * its answer.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's data.</summary>
	[Serializable]
	public class PlayerDataMessage : NetMessage
	{
		public PlayerData Data;

		public PlayerDataMessage()
		{
			EMessage = EMessage.GetPlayerData;
		}

		public PlayerDataMessage(ulong id = 0, PlayerData playerData = null) : this()
		{
			Token = id;
			Data = playerData;
		}
	}
}
