using System;

namespace BrisaTec.Ccg
{
	/// <summary>The result of an arena action (Value 1 when it succeeded).</summary>
	[Serializable]
	public class ArenaAction_FeCl : NetMessage
	{
		public ArenaState.EAction Action;
		public int Value;

		public ArenaAction_FeCl()
		{
			EMessage = EMessage.ArenaAction;
		}
	}
}
