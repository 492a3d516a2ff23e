/*
 * Represents one clickable row of the social log, and carries the notification Type and the Ticket
 * the panel uses to find the row again. On click, it converts the pointer position into the Text's
 * local space and walks the text generator's glyph quads to find which character was hit. It
 * returns -1 when no character contains the point or when a check fails. Canvas is looked up in
 * Start, so the hit test only works after Start has run.
 */
using BrisaTec.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg 
{	
	public class SocialLogEntry : XPanel, IPointerUpHandler, IPointerDownHandler, IPointerClickHandler
	{
		//-----------LINK-----------//
		public Text     Text;
		public Image    Icon;
		public Button   Button;
		
		//-------SECTION:DATA-----------//
		Canvas Canvas { get; set; }
		public SocialNotify Type { get; set; }
		public ulong Ticket { get; set; }

		//--------SECTION:MONOBEHAVIOUR---------//
		
		protected override void Awake()
		{ 
			base.Awake(); 

			gameObject.SetActive(true);
		}

		protected override void Start()
		{ 
			base.Start(); 

			Canvas = base.GetComponentInParent<Canvas>();

			Show(false);
		}

		// Required for IPointerClickHandler to work :/ 
		public void OnPointerDown(PointerEventData eventData) { }
		public void OnPointerUp(PointerEventData eventData) { }

		public void OnPointerClick(PointerEventData eventData)
		{
			if(XDebug.Verify(Text != null))
				generateTextInfo(eventData);
		}
		
		int generateTextInfo(PointerEventData eventData)
		{
			if(!XDebug.Verify(Canvas != null && Text != null && Text.text != null && Canvas.scaleFactor > 0.01f) || Text.text.Length <= 0)
				return -1;
			
			Vector2 convertedScreenPoint;
			if(!RectTransformUtility.ScreenPointToLocalPointInRectangle(Text.rectTransform, eventData.position, eventData.pressEventCamera, out convertedScreenPoint))
				return -1;

			// The rect is scaled by the canvas factor so the generation settings describe pixel
			// size; for example, a 100x20 rect on a canvas scaled by 2 becomes 200x40.
			var textRectSize = new Vector2(Text.rectTransform.rect.width * Canvas.scaleFactor, Text.rectTransform.rect.height * Canvas.scaleFactor);
			TextGenerationSettings settings = Text.GetGenerationSettings(textRectSize);

			if(!XDebug.Verify(settings.scaleFactor > float.Epsilon ))
				return -1;

			// Generator vertices are in scaled units, and multiplying by this inverse brings them
			// back to the Text's local space: a vertex at (40,-10) with scale 2 becomes (20,-5).
			float scaleFactor = 1.0f/settings.scaleFactor;
			
			IList<UIVertex> verts = Text.cachedTextGenerator.verts;
			if(!XDebug.Verify(verts != null && verts.Count > 0))
				return -1;
			
			int hyperlinkIndex = -1;
			Vector2 minVert = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 maxVert = new Vector2(float.MinValue, float.MinValue);
			// Each character owns four vertices; i*4 is its top-left corner and i*4+2 its
			// bottom-right, so the test checks x between them and y from bottom up to top. If
			// quads overlap, the last matching character wins.
			for(int i = 0; i < Text.text.Length && i < verts.Count/4; i++)
			{
				//begin, end, end-begin (hidden quad due to hyperlink?)
				if(verts[i*4].position == verts[i*4+2].position) 
					continue;
				
				Vector3 minOffset = verts[i*4].position*scaleFactor;
				Vector3 maxOffset = verts[i*4+2].position*scaleFactor;
				minVert.x = XMath.Min(minOffset.x, minVert.x);
				minVert.y = XMath.Min(maxOffset.y, minVert.y);
				maxVert.x = XMath.Max(maxOffset.x, maxVert.x);
				maxVert.y = XMath.Max(minOffset.y, maxVert.y);
				
				if(convertedScreenPoint.x >= minOffset.x && convertedScreenPoint.x <= maxOffset.x && 
				   convertedScreenPoint.y >= maxOffset.y && convertedScreenPoint.y <= minOffset.y)
				{
					hyperlinkIndex = i;
				}
			}
			
			return hyperlinkIndex;
		}
	}    
}
