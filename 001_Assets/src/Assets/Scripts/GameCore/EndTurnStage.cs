using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>How far a player has gone in ending the turn; the stages are ordered.</summary>
	public enum EndTurnStage
	{
		None,
		Idle,
		Timer,
		Ready,
		Soft,
		Hard,
	}
}
