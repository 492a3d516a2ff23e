using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's state of one login notification (a notice shown at login until the player acknowledges it).</summary>
	[Serializable]
	public class PlayerLoginNotificationData
	{
		public bool Acknowledged;
	}
}
