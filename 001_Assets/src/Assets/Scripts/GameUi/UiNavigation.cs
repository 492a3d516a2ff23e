using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>Keyboard and pad navigation of the UI: which control is current (selected in the event system).</summary>
	public static class UiNavigation
	{
		/// <summary>Makes the control the current one.</summary>
		public static void SetCurrent(Selectable selectable)
		{
			EventSystem eventSystem = EventSystem.current;
			if (XDebug.Verify(selectable != null, "UiNavigation.SetCurrent: no control") && eventSystem != null)
			{
				eventSystem.SetSelectedGameObject(selectable.gameObject);
			}
		}
	}
}
