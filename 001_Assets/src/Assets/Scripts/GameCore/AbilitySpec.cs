using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>An ability named in game data: the GUID of its CardAbilityData and up to four values as text.</summary>
	[Serializable]
	public class AbilitySpec
	{
		public GUID guid;
		public string[] value;

		public void PostProcess()
		{
			XDebug.VerifyWarn(guid != GUID.Invalid, "AbilitySpec without an ability GUID");
		}
	}
}
