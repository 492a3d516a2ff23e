using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks the server for the next daily missions.</summary>
	[Serializable]
	public class DailyMissionGenerateNext_ClFe : NetMessage
	{
		public DailyMissionGenerateNext_ClFe()
		{
			EMessage = EMessage.DailyMissionGenerateNext;
		}
	}
}
