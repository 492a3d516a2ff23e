using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Util
{
	/// <summary>Makes any UI element clickable: a click calls OnClick.</summary>
	public class XUIEventHandler : MonoBehaviour, IPointerClickHandler
	{
		public Action OnClick;

		public void OnPointerClick(PointerEventData eventData)
		{
			if (OnClick != null)
				OnClick();
		}
	}
}
