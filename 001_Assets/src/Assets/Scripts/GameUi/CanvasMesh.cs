using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>A mesh drawn in a UI canvas (a graph, a slug's text); <see cref="Reset"/> rebuilds it from its content.</summary>
	public class CanvasMesh : MaskableGraphic
	{
		/// <summary>Rebuilds the mesh, so that its extents match what it shows now.</summary>
		public void Reset()
		{
			// Marks the vertices dirty, so the graphic refills its mesh at the next canvas
			// rebuild.
			SetVerticesDirty();
		}
	}
}
