using UnityEngine;

namespace BrisaTec.Util
{
	/// <summary>
	/// A background mesh of Width by Height cut in nine: the corners keep their Border size, the edges and the middle
	/// stretch. CreateMesh rebuilds it after a size change (the 4 x 4 grid of vertices, from the bottom left corner).
	/// </summary>
	public class NineSliceMesh : MonoBehaviour
	{
		public float Width = 1f;
		public float Height = 1f;
		public float Border = 0.1f;

		public Mesh Mesh { get; private set; }

		public void CreateMesh()
		{
			// The border is capped at half the smaller side so the inner grid lines never cross.
			// Width 1, Height 0.1 and Border 0.1 give a border of 0.05.
			float border = Mathf.Min(Border, Mathf.Min(Width, Height) / 2f);
			float[] xs = { 0f, border, Width - border, Width };
			float[] ys = { 0f, border, Height - border, Height };
			var vertices = new Vector3[16];
			for (int row = 0; row < 4; ++row)
			{
				for (int column = 0; column < 4; ++column)
				{
					vertices[row * 4 + column] = new Vector3(xs[column], ys[row], 0f);
				}
			}
			if (Mesh == null)
			{
				Mesh = new Mesh();
			}
			Mesh.vertices = vertices;
			var triangles = new int[54];
			for (int quad = 0; quad < 9; ++quad)
			{
				// This is the bottom left vertex of the quad. Quad 4, the middle, sits in row 1,
				// column 1, so its corner is vertex 5.
				int corner = (quad / 3) * 4 + quad % 3;
				int t = quad * 6;
				triangles[t] = corner;
				triangles[t + 1] = corner + 4;
				triangles[t + 2] = corner + 5;
				triangles[t + 3] = corner;
				triangles[t + 4] = corner + 5;
				triangles[t + 5] = corner + 1;
			}
			Mesh.triangles = triangles;
		}
	}
}
