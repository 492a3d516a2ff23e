/*
 * Asks to open the weekly chest; the request carries only its token and message type.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Opens the weekly chest.</summary>
	[Serializable]
	public class WeeklyChestOpen_ClFe : NetMessage
	{
		public WeeklyChestOpen_ClFe()
		{
			EMessage = EMessage.OpenWeeklyChest;
		}

		public WeeklyChestOpen_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
