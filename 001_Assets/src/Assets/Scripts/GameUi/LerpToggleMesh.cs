using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Fades a mesh (a preview symbol, a tooltip's background) in (on) and out (off): its material's alpha follows the toggle; it is not drawn when off.</summary>
	public class LerpToggleMesh : LerpToggle
	{
		public Renderer Renderer;

		private bool hasColorOn;
		private Color colorOn;

		protected override void UpdateAffected()
		{
			if (Renderer == null)
				Renderer = GetComponent<Renderer>();

			if (XDebug.Verify(Renderer != null))
			{
				var material = Renderer.material;
				if (!hasColorOn)
				{
					colorOn = material.color;
					hasColorOn = true;
				}
				var color = colorOn;
				color.a = Mathf.Lerp(0.0f, colorOn.a, conversionProportion);
				material.color = color;
				Renderer.enabled = conversionProportion > 0f;
			}
		}
	}
}
