/*
 * Sends the player's settings as one UserSettings object in a SetUserSettings message; neither
 * constructor sets a token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's settings kept on the server.</summary>
	[Serializable]
	public class SetUserSettingsMessage : NetMessage
	{
		public UserSettings UserSettings;

		public SetUserSettingsMessage()
		{
			EMessage = EMessage.SetUserSettings;
		}

		public SetUserSettingsMessage(UserSettings userSettings) : this()
		{
			UserSettings = userSettings;
		}
	}
}
