using System;

namespace BrisaTec.Ccg
{
	/// <summary>A tip shown while the game loads: the localization key of its text.</summary>
	[Serializable]
	public class LoadingTipData
	{
		public string StringKey;

		public void PostProcess()
		{
			XDebug.VerifyWarn(!string.IsNullOrEmpty(StringKey), "LoadingTipsDb: a tip has no string key");
		}
	}
}
