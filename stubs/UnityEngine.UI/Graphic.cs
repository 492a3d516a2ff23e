// Stand-in for Unity's UnityEngine.UI graphics (Graphic, Image, RawImage, Text, VertexHelper): they keep what they show and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private Material m_Material;
		[SerializeField] private bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		private static Material defaultMaterial;

		// With none set, the shared default UI material (never null, as in Unity).
		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultMaterial ?? (defaultMaterial = new Material((Shader)null) { name = "Default UI Material" }); }
			set { m_Material = value; }
		}
		public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public Rect GetPixelAdjustedRect() { return rectTransform.rect; }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
		// Headless: there is no mesh to rebuild for the next frame.
		public virtual void SetVerticesDirty() { }
		/// <summary>
		/// Takes the colour at once, ignoring the duration; Unity instead tweens the renderer's
		/// colour over it.
		/// </summary>
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { m_Color = targetColor; }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class VertexHelper
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();

		public int currentVertCount { get { return vertices.Count; } }
		public void Clear() { vertices.Clear(); }
		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = vertices[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { vertices[i] = vertex; }
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public Type type { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = string.Empty;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }

		// Headless: a rough width of the text in pixels, half the font size a character.
		public float preferredWidth { get { return m_Text.Length * fontSize * 0.5f; } }
		public float preferredHeight { get { return m_Text.Length == 0 ? 0f : m_Text.Split('\n').Length * fontSize * 1.2f; } }

		// The layout of the text as it stands, in pixels of the canvas's scale.
		public TextGenerator cachedTextGenerator { get { return new TextGenerator(m_Text, rectTransform.rect, fontSize, GetGenerationSettings(rectTransform.rect.size).scaleFactor); } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			// Only the scale factor is filled in; Unity's also carries the font, size and extents.
			return new TextGenerationSettings { scaleFactor = canvas != null ? canvas.scaleFactor : 1f };
		}
	}
}
