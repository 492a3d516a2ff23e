using System;

namespace BrisaTec.Ccg
{
	/// <summary>The result of an arena bout: the stage played and the run's score.</summary>
	[Serializable]
	public class ArenaActionBoutResult_FeCl : ArenaAction_FeCl
	{
		public ArenaState.ArenaStage Stage;
		public int Wins;
		public int Losses;
		public ArenaState.EState State;

		public ArenaActionBoutResult_FeCl()
		{
		}
	}
}
