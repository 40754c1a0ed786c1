// Stand-in for TextMeshPro (TMPro.TMP_TextInfo, TMP_LinkInfo, TMP_TextUtilities, ShaderUtilities): links read from the markup; no geometry, so no hit test.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
	public struct TMP_LinkInfo
	{
		internal string linkId;

		public string GetLinkID() { return linkId ?? ""; }
	}

	public class TMP_TextInfo
	{
		static readonly Regex Link = new Regex("<link=[\"']?([^\"'>]*)[\"']?>.*?</link>", RegexOptions.Singleline);

		public int linkCount;
		public TMP_LinkInfo[] linkInfo;

		public TMP_TextInfo(TMP_Text textComponent)
		{
			var matches = Link.Matches(textComponent.text ?? "");
			linkCount = matches.Count;
			// This holds exactly linkCount entries; the array TextMeshPro fills can be longer than
			// linkCount.
			linkInfo = new TMP_LinkInfo[linkCount];
			for (int i = 0; i < linkCount; i++)
				linkInfo[i] = new TMP_LinkInfo { linkId = matches[i].Groups[1].Value };
		}
	}

	public static class TMP_TextUtilities
	{
		// No glyph geometry headless: no point is over a link.
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
	}

	public static class ShaderUtilities
	{
		public static int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
	}
}
