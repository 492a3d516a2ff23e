using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrisaTec.Util
{
	public static class MonoBehaviourUtil
	{
		// Stops the coroutine if there is one, and forgets it.
		public static void SafeStopCoroutine(this MonoBehaviour owner, ref Coroutine coroutine)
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
		public static void SafeStartSingleCoroutine(this MonoBehaviour owner, ref Coroutine coroutine, IEnumerator routine)
		{
			SafeStopCoroutine(owner, ref coroutine);
			SafeStartCoroutine(owner, ref coroutine, routine);
		}

		// Starts the routine into the slot if the owner can run it (it exists and is active); else the slot is left as it was.
		public static void SafeStartCoroutine(this MonoBehaviour owner, ref Coroutine coroutine, IEnumerator routine)
		{
			if (XDebug.Verify(owner != null) && owner.gameObject.activeInHierarchy)
			{
				coroutine = owner.StartCoroutine(routine);
			}
		}

		// Calls the action after delay seconds, while the owner lives.
		public static Coroutine DoAfterDelay(this MonoBehaviour owner, float delay, Action action)
		{
			return owner.StartCoroutine(doAfterDelay(delay, action));
		}

		public static Coroutine DoAfterDelay(this MonoBehaviour owner, TimeSpan delay, Action action)
		{
			return DoAfterDelay(owner, (float)delay.TotalSeconds, action);
		}

		// Calls the action on the next frame, while the owner lives.
		public static Coroutine DoNextFrame(this MonoBehaviour owner, Action action)
		{
			return owner.StartCoroutine(doNextFrame(action));
		}

		// Calls the action at the end of this frame, while the owner lives.
		public static Coroutine DoAtEndOfFrame(this MonoBehaviour owner, Action action)
		{
			return owner.StartCoroutine(doAtEndOfFrame(action));
		}

		public static void SetGameObjectActive(this Component component, bool active)
		{
			if (component != null)
			{
				component.gameObject.SetActive(active);
			}
		}

		public static void SetGameObjectActive(this GameObject gameObject, bool active)
		{
			if (gameObject != null)
			{
				gameObject.SetActive(active);
			}
		}

		// Destroys the component's object if there is one, and forgets it.
		public static void SafeDestroyGameObject<T>(ref T component) where T : Component
		{
			if (component != null)
			{
				Object.Destroy(component.gameObject);
			}
			component = null;
		}

		// Destroys the object (a material instance, a texture, ...) if there is one, and forgets it.
		public static void SafeDestroyObject<T>(ref T obj) where T : Object
		{
			if (obj != null)
			{
				Object.Destroy(obj);
			}
			obj = null;
		}

		private static IEnumerator doAfterDelay(float delay, Action action)
		{
			yield return new WaitForSeconds(delay);
			action();
		}

		private static IEnumerator doAtEndOfFrame(Action action)
		{
			yield return new WaitForEndOfFrame();
			action();
		}

		private static IEnumerator doNextFrame(Action action)
		{
			yield return null;
			action();
		}
	}
}
