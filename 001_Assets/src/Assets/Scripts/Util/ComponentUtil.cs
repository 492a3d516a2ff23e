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
