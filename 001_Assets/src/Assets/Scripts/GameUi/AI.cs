using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The component that lets the simulation's AI play for a local player.</summary>
	public class AI : MonoBehaviour
	{
		public bool IsActive { get; private set; }

		public void Init()
		{
			IsActive = true;
		}

		public void Abort()
		{
			IsActive = false;
			StopAllCoroutines();
		}

		public void OnPerformedAction(GameAction gameAction, SGame performedGame)
		{
		}
	}
}
