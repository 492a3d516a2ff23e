using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The client's view of the player's achievements, as the server sent them; the server reports progress on them.</summary>
	public class CAchievementCollection
	{
		private readonly List<AchievementState> achievements;

		public CAchievementCollection(List<AchievementState> achievements)
		{
			this.achievements = achievements;
		}

		/// <summary>Progress on an achievement; the achievement panel reads the states when it is shown.</summary>
		public bool HandleAchievementProgressUpdate(AchievementProgressUpdate_FeCl message)
		{
			return XDebug.Verify(message != null) && achievements != null;
		}
	}
}
