/*
 * Carries the player's status flags, tagged EMessage.SetPlayerFlag by its parameterless
 * constructor.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's status flags.</summary>
	[Serializable]
	public class SetPlayerFlagMessage : NetMessage
	{
		public PlayerDataStatusFlags Flags;

		public SetPlayerFlagMessage()
		{
			EMessage = EMessage.SetPlayerFlag;
		}
	}
}
