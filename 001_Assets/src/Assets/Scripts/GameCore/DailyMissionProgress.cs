using System;

namespace BrisaTec.Ccg
{
	/// <summary>How far a daily mission went during one game: its value at the start and now, and whether it is done.</summary>
	public class DailyMissionProgress
	{
		public long ProgressStart;
		public long ProgressEnd;
		public bool IsComplete;
	}
}
