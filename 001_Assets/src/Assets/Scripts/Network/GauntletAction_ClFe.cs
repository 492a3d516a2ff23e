using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks the server for a gauntlet action (start with gold or mythril, next bout, continue, collect the rewards, ...).</summary>
	[Serializable]
	public class GauntletAction_ClFe : NetMessage
	{
		public GauntletState.EAction Action;
		public int Value;

		public GauntletAction_ClFe()
		{
			EMessage = EMessage.GauntletAction;
		}

		public GauntletAction_ClFe(ulong token, GauntletState.EAction action, int value) : this()
		{
			Token = token;
			Action = action;
			Value = value;
		}
	}
}
