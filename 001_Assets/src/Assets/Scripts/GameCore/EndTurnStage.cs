using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>How far a player has gone in ending the turn; the stages are ordered. Not ending it is None on the board and
	/// Idle in the game (a resumed board takes the game's), one stage.</summary>
	public enum EndTurnStage
	{
		None,
		Idle = None,
		Timer,
		Ready,
		Soft,
		Hard,
	}
}
