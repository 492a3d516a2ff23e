/*
 * Holds the changed settings; the list is not created here, so it is null until set or read.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Changes to the game settings.</summary>
	[Serializable]
	public class GameSettingsChangedMessage : NetMessage
	{
		public List<SettingChanged> SettingChanged;

		public GameSettingsChangedMessage()
		{
			EMessage = EMessage.GameSettingsChanged;
		}
	}
}
