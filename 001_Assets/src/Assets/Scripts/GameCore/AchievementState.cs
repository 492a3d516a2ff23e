using System;

namespace BrisaTec.Ccg
{
	/// <summary>The state of one of the player's achievements, as the server sends it (read by CAchievementCollection).</summary>
	[Serializable]
	public class AchievementState
	{
	}
}
