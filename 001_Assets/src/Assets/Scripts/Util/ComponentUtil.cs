using UnityEngine;

namespace BrisaTec.Util
{
	public static class ComponentUtil
	{
		/// <summary>The component is there: not null and not destroyed.</summary>
		public static bool ExistsInScene(this Component component)
		{
			return component != null;
		}

		/// <summary>The object is there: not null, and not destroyed if it is a Unity object (a component behind an interface too).</summary>
		public static bool ExistsInScene<T>(this T obj) where T : class
		{
			Object unityObject = obj as Object;
			return unityObject != null || (!(obj is Object) && obj != null);
		}

		/// <summary>Shows or hides the component's object, if there is one.</summary>
		public static void SetActiveIfNotNull(this Component component, bool active)
		{
			if (component != null)
			{
				component.gameObject.SetActive(active);
			}
		}
	}
}
