using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Board objects told (through ExecuteEvents) that the play phase ends.</summary>
	public interface IEndPlayPhaseHandler : UnityEngine.EventSystems.IEventSystemHandler
	{
		/// <summary>
		/// Takes no arguments; the phase ending is the whole message.
		/// </summary>
		void OnEndPlayPhase();
	}
}
