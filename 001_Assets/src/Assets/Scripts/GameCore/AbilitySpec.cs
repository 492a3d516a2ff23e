using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// An ability named in game data: the GUID of its CardAbilityData, up to four values as text, and what activating it
	/// costs (an action, energy, mana, life, ...; none when left out).
	/// </summary>
	[Serializable]
	public class AbilitySpec
	{
		public GUID guid;
		public string[] value;
		[OmitIfDefault]
		public SCardAbilityCost cost;

		public void PostProcess()
		{
			XDebug.VerifyWarn(guid != GUID.Invalid, "AbilitySpec without an ability GUID");
		}
	}
}
