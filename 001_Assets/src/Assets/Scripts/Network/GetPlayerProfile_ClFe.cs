/*
 * Requests the profile of PlayerId; the second constructor chains to the first, so EMessage is set
 * before Token and PlayerId.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for a player's profile.</summary>
	[Serializable]
	public class GetPlayerProfile_ClFe : NetMessage
	{
		public DBID PlayerId;

		public GetPlayerProfile_ClFe()
		{
			EMessage = EMessage.GetPlayerProfile;
		}

		public GetPlayerProfile_ClFe(ulong token, DBID playerId) : this()
		{
			Token = token;
			PlayerId = playerId;
		}
	}
}
