using System;

namespace BrisaTec.Ccg
{
	/// <summary>The next bout of the gauntlet: its stage and game setup.</summary>
	[Serializable]
	public class GauntletActionNextBout_FeCl : GauntletAction_FeCl
	{
		public GameSetup GameSetup;
		public GauntletState.GauntletStage Stage;

		public GauntletActionNextBout_FeCl()
		{
		}
	}
}
