/*
 * Requests the gauntlet run; its answer, GetGauntletState_FeCl, uses the same
 * EMessage.GauntletGetState.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the player's gauntlet run.</summary>
	[Serializable]
	public class GetGauntletState_ClFe : NetMessage
	{
		public GetGauntletState_ClFe()
		{
			EMessage = EMessage.GauntletGetState;
		}

		public GetGauntletState_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
