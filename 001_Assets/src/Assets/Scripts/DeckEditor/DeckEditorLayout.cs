using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Listens for rect transform changes and resizes the texture accordingly so that the texture doesn't append.
	/// </summary>
	public class DeckEditorLayout : MonoBehaviour
	{
		public RawImage LeftCenterDivider;
		public RawImage RightCenterDivider;

		/// <summary>
		/// Sets the image to tile without scaling.
		/// </summary>
		private void tileDivider(RawImage tileableDiv)
		{
			// An unassigned divider is skipped.
			if (tileableDiv != null)
			{
				RectTransform rt = tileableDiv.GetComponent<RectTransform>();
				if (XDebug.Verify(rt != null))
				{
					// sizeDelta matches the drawn size only while the anchors coincide. For
					// example, 400 by 8 gives a uv width of 50, so the texture repeats fifty times
					// across.
					float width = rt.sizeDelta.x;
					float height = rt.sizeDelta.y;
					//scale should be ratio of width to height, as long as height is greater than 1 pixel (if we go less than 1 px, we'll be tiling th wrong side)
					tileableDiv.uvRect = new Rect(0, 0, height < 1 ? 1 : width / height, 1);
				}
			}
		}

		/// <summary>
		/// Called whenever the layout transform dimensions change.  Adjusts the UVRect for the dividers so they repeat instead of scaling.
		/// </summary>
		public void OnRectTransformDimensionsChange()
		{
			tileDivider(LeftCenterDivider);
			tileDivider(RightCenterDivider);
		}
	}
}
