using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the player's arena run.</summary>
	[Serializable]
	public class GetArenaState_ClFe : NetMessage
	{
		public GetArenaState_ClFe()
		{
			EMessage = EMessage.ArenaGetState;
		}

		public GetArenaState_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
