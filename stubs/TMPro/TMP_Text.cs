// Stand-in for TextMesh Pro's TMPro text components (TMP_Text, TextMeshProUGUI, TextMeshPro): they keep their text and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] private string m_text = string.Empty;

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
		public float fontSize { get; set; } = 36f;
		public Material fontSharedMaterial { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
