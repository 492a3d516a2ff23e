using System;

namespace BrisaTec.Ccg
{
	/// <summary>The result of a gauntlet action (Value 1 when it succeeded).</summary>
	[Serializable]
	public class GauntletAction_FeCl : NetMessage
	{
		public GauntletState.EAction Action;
		public int Value;

		public GauntletAction_FeCl()
		{
			EMessage = EMessage.GauntletAction;
		}
	}
}
