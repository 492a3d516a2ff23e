using System;

namespace BrisaTec.Ccg
{
	/// <summary>Starts a single player game of the demo.</summary>
	[Serializable]
	public class StartSinglePlayerDemoGameMessage_ClFe : NetMessage
	{
		public GUID MissionGuid;

		public StartSinglePlayerDemoGameMessage_ClFe()
		{
			EMessage = EMessage.StartSinglePlayerGame;
		}

		public StartSinglePlayerDemoGameMessage_ClFe(GUID missionGuid) : this()
		{
			MissionGuid = missionGuid;
		}
	}
}
