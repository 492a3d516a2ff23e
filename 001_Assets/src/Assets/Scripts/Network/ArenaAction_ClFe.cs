using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks the server for an arena action (start with gold or mythril, next bout, collect the rewards, ...).</summary>
	[Serializable]
	public class ArenaAction_ClFe : NetMessage
	{
		public ArenaState.EAction Action;
		public int Value;

		public ArenaAction_ClFe()
		{
			EMessage = EMessage.ArenaAction;
		}

		public ArenaAction_ClFe(ulong token, ArenaState.EAction action, int value) : this()
		{
			Token = token;
			Action = action;
			Value = value;
		}
	}
}
