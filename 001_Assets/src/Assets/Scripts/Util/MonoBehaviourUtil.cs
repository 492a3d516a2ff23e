using System.Collections;
using UnityEngine;

namespace BrisaTec.Util
{
	public static class MonoBehaviourUtil
	{
		// Stops the coroutine if there is one, and forgets it.
		public static void SafeStopCoroutine(MonoBehaviour owner, ref Coroutine coroutine)
		{
			if (coroutine != null)
			{
				if (owner != null)
				{
					owner.StopCoroutine(coroutine);
				}
				coroutine = null;
			}
		}

		// Starts the routine as the only one kept in this slot: the one running there before is stopped.
		public static void SafeStartSingleCoroutine(MonoBehaviour owner, ref Coroutine coroutine, IEnumerator routine)
		{
			SafeStopCoroutine(owner, ref coroutine);
			if (XDebug.Verify(owner != null) && owner.gameObject.activeInHierarchy)
			{
				coroutine = owner.StartCoroutine(routine);
			}
		}
	}
}
