// Stand-in for TextMeshPro (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro): holds its text and font settings; sizes are estimated, no rendering.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	[System.Flags]
	public enum FontStyles { Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10, SmallCaps = 0x20 }

	public class TMP_FontAsset : ScriptableObject { }

	public abstract class TMP_Text : MaskableGraphic
	{
		protected string m_text = "";
		Material m_fontMaterial;

		public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
		public TMP_FontAsset font { get; set; }
		public float fontSize { get; set; } = 36f;
		public float fontSizeMin { get; set; }
		public float fontSizeMax { get; set; } = 72f;
		public FontStyles fontStyle { get; set; }
		public Color outlineColor { get; set; } = new Color(0f, 0f, 0f, 1f);
		public float outlineWidth { get; set; }

		// No per-instance copy is made headless: the material set is the one read back.
		public virtual Material fontSharedMaterial { get { return m_fontMaterial; } set { m_fontMaterial = value; } }
		public virtual Material fontMaterial { get { return m_fontMaterial; } set { m_fontMaterial = value; } }

		// Estimate: half the font size per character of the longest line, one font size per line.
		public float preferredWidth { get { return TextMetrics.Width(m_text, fontSize); } }
		public float preferredHeight { get { return TextMetrics.Height(m_text, fontSize); } }

		// The links of the text (<link="id">text</link>), found from its markup.
		public TMP_TextInfo textInfo { get { return new TMP_TextInfo(this); } }
	}

	public class TextMeshProUGUI : TMP_Text
	{
		// No layout pass: the preferred sizes are worked out when read.
		public virtual void CalculateLayoutInputHorizontal() { }
	}

	public class TextMeshPro : TMP_Text { }
}
