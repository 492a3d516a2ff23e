using System;

namespace BrisaTec.Ccg
{
	/// <summary>Checks what players write (their names) against the banned words of the game settings.</summary>
	public class ChatFilter
	{
		private readonly GameSettingsHandleSimple gameSettingsHandle;

		public ChatFilter(GameSettingsHandleSimple gameSettingsHandle)
		{
			this.gameSettingsHandle = gameSettingsHandle;
		}

		/// <summary>The text holds none of the banned words (in any case).</summary>
		public bool IsClean(string text)
		{
			GameSettings settings = gameSettingsHandle != null ? gameSettingsHandle.GameSettings : null;
			if (string.IsNullOrEmpty(text) || settings == null || string.IsNullOrEmpty(settings.BannedWords))
			{
				return true;
			}
			foreach (string word in settings.BannedWords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
