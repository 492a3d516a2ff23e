using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The changes made to the game settings at once.</summary>
	public class SettingsChangedArgs : EventArgs
	{
		public readonly List<SettingChanged> Changes;

		public SettingsChangedArgs(List<SettingChanged> changes)
		{
			Changes = changes;
		}
	}
}
