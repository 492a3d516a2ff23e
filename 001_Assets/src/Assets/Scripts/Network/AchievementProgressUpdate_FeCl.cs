/*
 * Declares no fields of its own; the constructor only sets the message kind to
 * AchievementProgressUpdate.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Progress of the player's achievements.</summary>
	[Serializable]
	public class AchievementProgressUpdate_FeCl : NetMessage
	{
		public AchievementProgressUpdate_FeCl()
		{
			EMessage = EMessage.AchievementProgressUpdate;
		}
	}
}
