/*
 * Extends RawImage so that each vertex also carries uv1, its position normalised over the
 * pixel-adjusted rect, from (0,0) at bottom-left to (1,1) at top-right.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	public class XRawImage : RawImage
	{
		protected XRawImage () { }

		protected override void OnPopulateMesh (VertexHelper vh)
		{
			base.OnPopulateMesh (vh);
			if (vh.currentVertCount > 0)
			{
				Rect rect = base.GetPixelAdjustedRect ();
				UIVertex vert = new UIVertex ();
				if (rect.width > 0 && rect.height > 0)
				{
					for (int i = 0; i < vh.currentVertCount; i++)
					{
						vh.PopulateUIVertex (ref vert, i);
						// A vertex halfway across the rect gets 0.5.
						vert.uv1.x = (vert.position.x - rect.x) / rect.width;
						vert.uv1.y = (vert.position.y - rect.y) / rect.height;
						vh.SetUIVertex (vert, i);
					}
				}
			}
		}
	}
}
