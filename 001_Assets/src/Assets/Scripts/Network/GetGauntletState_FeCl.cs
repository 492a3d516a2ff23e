/*
 * The server's reply with the gauntlet run, under the same EMessage.GauntletGetState as the
 * request.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's gauntlet run.</summary>
	[Serializable]
	public class GetGauntletState_FeCl : NetMessage
	{
		public GauntletState GauntletState;

		public GetGauntletState_FeCl()
		{
			EMessage = EMessage.GauntletGetState;
		}
	}
}
