/*
 * Gives one map node its hover and press coloring, and hands every drag that starts on it to the
 * shared WorldPlane. Init places the node and stores its NodeData. Init must run before any click,
 * because a click passes nodeData to WorldPlane.ExecuteNodeFunc. The two flags isPressed and
 * isMouseOver decide which of the three highlight levels each pointer callback restores. Enter,
 * click and up events are ignored while WorldPlane reports a drag, so only drag handlers act
 * mid-drag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using BrisaTec;

namespace BrisaTec.Ccg
{
	////////////////////////////////////////////////////////////////////////////////////////////////
	
	public class MapNode : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		public MeshRenderer      markerRenderer;
		
		public TypogenicText     nameLabel;
		
		[NonSerialized]
		public NodeData          nodeData;
		
		/// <summary>
		/// Set on pointer down and cleared on pointer up or drag start; pointer exit uses it to
		/// keep the pressed color.
		/// </summary>
		bool isPressed = false;
		
		/// <summary>
		/// True only while the pointer is over the node and no drag was active on entry.
		/// </summary>
		bool isMouseOver = false;

		
		////////////////////////////////////////////////////////////////////////////////////////////

		public void Init(Transform parent, NodeData _nodeData, Vector3 pos)
		{
			transform.SetParent(parent);
			transform.localPosition = pos;
			
			nodeData = _nodeData;

			// The label shows the localized text for nodeData.name.
			nameLabel.Text = Localization.Get(nodeData.name);
		}

		
		///////////////////////////////////////////////////////////////////////
		
		private void Highlight(int value)
		{
			if (value == 2)
			{
				nameLabel.ColorTopLeft = new Color32(0, 255, 0, 255);
				markerRenderer.material.color = new Color32(0, 255, 0, 255);
			}
			else if (value == 1)
			{
				nameLabel.ColorTopLeft = new Color32(0, 205, 0, 255);
				markerRenderer.material.color = new Color32(0, 205, 0, 255);
			}
			else
			{
				nameLabel.ColorTopLeft = new Color32(255, 255, 255, 255);
				markerRenderer.material.color = new Color32(208, 92, 0, 255);
			}
		}
		
		public void OnBeginDrag(PointerEventData eventData)
		{
			// Both flags are cleared so the node shows no highlight for the rest of the drag.
			isMouseOver = false;
			isPressed = false;
			
			Highlight(0);

			WorldPlane.Instance.OnBeginDrag(eventData);
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			WorldPlane.Instance.OnDrag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			WorldPlane.Instance.OnEndDrag(eventData);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (WorldPlane.Instance.IsDragging) return;
			
			isMouseOver = true;

			Highlight(1);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			isMouseOver = false;
			
			// Leaving while the button is still held keeps the pressed color.
			Highlight(isPressed ? 2 : 0);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (WorldPlane.Instance.IsDragging) return;
			
			Highlight(isMouseOver ? 1 : 0);
			
			WorldPlane.Instance.ExecuteNodeFunc(nodeData);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			isPressed = true;

			Highlight(2);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			// During a drag isPressed is left as is; OnBeginDrag has already cleared it.
			if (WorldPlane.Instance.IsDragging) return;
			
			isPressed = false;
			
			Highlight(isMouseOver ? 1 : 0);
		}
	}
}
