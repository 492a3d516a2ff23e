using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A pointer event that a hand passes on to its listeners.</summary>
	public class PointerEventArgs : EventArgs
	{
		public readonly UnityEngine.EventSystems.PointerEventData EventData;

		public PointerEventArgs(UnityEngine.EventSystems.PointerEventData eventData)
		{
			EventData = eventData;
		}
	}
}
