using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Forwards an animation event to listeners, with this component as the sender.</summary>
	public class AnimateEventDelegateThis : MonoBehaviour
	{
		[Serializable]
		public class ThisEvent : UnityEngine.Events.UnityEvent<AnimateEventDelegateThis>
		{
		}

		public ThisEvent Event1 = new ThisEvent();

		// Called by the animation.
		public void OnEvent1()
		{
			Event1.Invoke(this);
		}
	}
}
