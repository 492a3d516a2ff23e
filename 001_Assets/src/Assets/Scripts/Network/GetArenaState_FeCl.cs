/*
 * The server's reply with the arena run, under the same EMessage.ArenaGetState as
 * GetArenaState_ClFe.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's arena run.</summary>
	[Serializable]
	public class GetArenaState_FeCl : NetMessage
	{
		public ArenaState ArenaState;

		public GetArenaState_FeCl()
		{
			EMessage = EMessage.ArenaGetState;
		}
	}
}
