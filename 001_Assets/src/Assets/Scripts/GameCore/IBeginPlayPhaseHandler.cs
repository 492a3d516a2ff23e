using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Board objects told (through ExecuteEvents) that the play phase begins (resume: the game is being resumed).</summary>
	public interface IBeginPlayPhaseHandler : UnityEngine.EventSystems.IEventSystemHandler
	{
		void OnBeginPlayPhase(bool resume);
	}
}
