using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Component for implementing "click anywhere to exit" functionality within the Redux main menu band panels.
	/// </summary>
	public class MainMenuBandPanel : MonoBehaviour, IPointerClickHandler
	{
		public void OnPointerClick( PointerEventData eventData )
		{
			// This can be null in the inner menu training screen
			if( XDebug.Verify( SceneSingleton< MainMenu2 >.IsInstantiated ) )
			{
				// When TryEscape reports that it handled the click, the band panel stays open.
				if( ModalStates.TryEscape() )
				{
					return;
				}
				SceneSingleton< MainMenu2 >.Instance.TryPopBandPanel();
			}
		}
	}
}
