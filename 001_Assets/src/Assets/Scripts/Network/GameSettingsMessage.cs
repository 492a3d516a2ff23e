using System;

namespace BrisaTec.Ccg
{
	/// <summary>The server's game settings; sent empty to ask for them.</summary>
	[Serializable]
	public class GameSettingsMessage : NetMessage
	{
		public GameSettings GameSettings;

		public GameSettingsMessage()
		{
			EMessage = EMessage.GameSettings;
		}

		public GameSettingsMessage(ulong id) : this()
		{
			Token = id;
		}

		public GameSettingsMessage(ulong id, GameSettings gameSettings) : this()
		{
			Token = id;
			GameSettings = gameSettings;
		}
	}
}
