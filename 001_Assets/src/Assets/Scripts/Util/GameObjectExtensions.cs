using System;
using System.Collections.Generic;
using BrisaTec.Ccg;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace BrisaTec.Util
{
	public static class GameObjectExtensions
	{
		/// <summary>The first T under the object (itself included, inactive ones too), after the proxies of T there have made their copies.</summary>
		public static T GetComponentInChildrenCreateProxies<T>(this GameObject gameObject) where T : Component
		{
			createProxies<T>(gameObject);
			return gameObject.GetComponentInChildren<T>(true);
		}

		/// <summary>Every T under the object (itself included, inactive ones too), after the proxies of T there have made their copies.</summary>
		public static T[] GetComponentsInChildrenCreateProxies<T>(this GameObject gameObject) where T : Component
		{
			createProxies<T>(gameObject);
			return gameObject.GetComponentsInChildren<T>(true);
		}

		/// <summary>Fills result with the T's under the object, not counting the object's own.</summary>
		public static void GetComponentsInChildrenOnly<T>(this GameObject gameObject, bool includeInactive, List<T> result) where T : Component
		{
			result.Clear();
			foreach (T component in gameObject.GetComponentsInChildren<T>(includeInactive))
			{
				if (component.gameObject != gameObject)
				{
					result.Add(component);
				}
			}
		}

		/// <summary>Calls the function on every active handler of T under the object (itself included), as Unity's event
		/// system sends an event only to active components (an unused seat's parts on the board are inactive).</summary>
		public static void ExecuteInChildren<T>(this GameObject gameObject, BaseEventData eventData, Action<T, BaseEventData> function) where T : IEventSystemHandler
		{
			foreach (T handler in gameObject.GetComponentsInChildren<T>(false))
			{
				function(handler, eventData);
			}
		}

		/// <summary>The object is there: not null and not destroyed.</summary>
		public static bool ExistsInScene(this GameObject gameObject)
		{
			return gameObject != null;
		}

		/// <summary>Destroys the other children of the object's parent.</summary>
		public static void DestroySiblings(this GameObject gameObject)
		{
			Transform parent = gameObject.transform.parent;
			if (parent == null)
			{
				return;
			}
			for (int i = parent.childCount - 1; i >= 0; i--)
			{
				Transform sibling = parent.GetChild(i);
				if (sibling != gameObject.transform)
				{
					Object.Destroy(sibling.gameObject);
				}
			}
		}

		public static void DestroyChildren(this GameObject gameObject)
		{
			gameObject.transform.DestroyChildren();
		}

		/// <summary>The path that moves the object now, or null.</summary>
		public static AnimPath GetActive(this GameObject gameObject)
		{
			return AnimPath.GetActive(gameObject);
		}

		private static void createProxies<T>(GameObject gameObject) where T : Component
		{
			foreach (ProxyPrefabBase<T> proxy in gameObject.GetComponentsInChildren<ProxyPrefabBase<T>>(true))
			{
				proxy.CreateInstance();
			}
		}
	}
}
