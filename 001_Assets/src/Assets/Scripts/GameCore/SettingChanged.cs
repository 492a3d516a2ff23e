using System;

namespace BrisaTec.Ccg
{
	/// <summary>One change to the game settings: the setting's path (its field name; empty for all of them) and what happened to it.</summary>
	[Serializable]
	public class SettingChanged
	{
		public string Path;
		public SettingChangedType ChangeType;
		/// <summary>The setting's new value as JSON, for the game settings handle to apply (none for a reset).</summary>
		public string Value;
	}
}
