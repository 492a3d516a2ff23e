using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The rules of account data that the client and the server share.</summary>
	public static class AccountDataShared
	{
		public const int MinPlayerNameLength = 3;
		public const int MaxPlayerNameLength = 15;
		private const string PlayerNameCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !@#$%^&*()-_+<>?";

		/// <summary>What is wrong with the player name (string table keys); none when it may be used.</summary>
		public static List<string> ValidatePlayerName(ChatFilter chatFilter, string name)
		{
			var errors = new List<string>();
			string trimmed = name != null ? name.Trim() : string.Empty;
			if (trimmed.Length < MinPlayerNameLength)
			{
				errors.Add("PlayerNameTooShort");
			}
			if (trimmed.Length > MaxPlayerNameLength)
			{
				errors.Add("PlayerNameTooLong");
			}
			if (trimmed.Length > 0 && trimmed[0] == PlayerSaveData.MobPrefix)
			{
				errors.Add("PlayerNameInvalidStart");
			}
			foreach (char ch in trimmed)
			{
				if (PlayerNameCharacters.IndexOf(ch) < 0)
				{
					errors.Add("PlayerNameInvalidCharacters");
					break;
				}
			}
			if (chatFilter != null && !chatFilter.IsClean(trimmed))
			{
				errors.Add("PlayerNameNotAllowed");
			}
			return errors;
		}
	}
}
