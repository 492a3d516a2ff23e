using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Board objects told that the game ended, with the winner's index.</summary>
	public interface IEndGameHandler : UnityEngine.EventSystems.IEventSystemHandler
	{
		/// <summary>
		/// Extends IEventSystemHandler, so it can be sent with Unity's ExecuteEvents.
		/// </summary>
		void OnEndGame(int winnerIndex);
	}
}
