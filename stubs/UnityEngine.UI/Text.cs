// Stand-in for Unity UI (UnityEngine.UI.Text): holds its string and font settings; sizes are estimated, no font rendering.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		protected string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;

		// Estimate: half the font size per character of the longest line, one font size per line.
		public virtual float preferredWidth { get { return TextMetrics.Width(m_Text, fontSize); } }
		public virtual float preferredHeight { get { return TextMetrics.Height(m_Text, fontSize); } }
	}

	internal static class TextMetrics
	{
		static string Plain(string s) { return System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]*>", ""); }

		public static float Width(string text, float fontSize)
		{
			int longest = 0;
			foreach (var line in Plain(text).Split('\n')) if (line.Length > longest) longest = line.Length;
			return longest * fontSize * 0.5f;
		}

		public static float Height(string text, float fontSize)
		{
			return string.IsNullOrEmpty(text) ? 0f : Plain(text).Split('\n').Length * fontSize;
		}
	}
}
