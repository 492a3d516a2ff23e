// Stand-in for the asset-store component TypogenicText (signed-distance-field text on a mesh): it keeps its text, alignment and colours and draws nothing.
using UnityEngine;

public enum TTextAlignment
{
	Left,
	Center,
	Right
}

public class TypogenicText : MonoBehaviour
{
	public string Text = string.Empty;
	public float Size = 1f;
	public TTextAlignment Alignment = TTextAlignment.Left;
	public Color ColorTopLeft = Color.white;
	public Color ColorTopRight = Color.white;
	public Color ColorBottomLeft = Color.white;
	public Color ColorBottomRight = Color.white;

	public void SetColor(Color color)
	{
		ColorTopLeft = ColorTopRight = ColorBottomLeft = ColorBottomRight = color;
	}

	/// <summary>
	/// Builds nothing here; the real component rebuilds its text mesh.
	/// </summary>
	public void RebuildMesh()
	{
	}
}
