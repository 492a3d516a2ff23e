/*
 * Requests the Crucible state; the answer, CrucibleGetStateResponse_FeCl, uses the same
 * EMessage.CrucibleGetState.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the player's Crucible run.</summary>
	[Serializable]
	public class CrucibleGetState_ClFe : NetMessage
	{
		public CrucibleGetState_ClFe()
		{
			EMessage = EMessage.CrucibleGetState;
		}

		public CrucibleGetState_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
