/*
 * Carries one player's profile data from the server to the client as a network message.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player's profile.</summary>
	[Serializable]
	public class GetPlayerProfile_FeCl : NetMessage
	{
		public PlayerProfileData Data;

		public GetPlayerProfile_FeCl()
		{
			// MessageResponseTable.Activate uses this tag to choose which registered handlers
			// receive the message.
			EMessage = EMessage.GetPlayerProfile;
		}
	}
}
