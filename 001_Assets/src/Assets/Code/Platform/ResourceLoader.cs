/*
 * Reads TextAssets from Unity's Resources folders through IStorage. Each method loads the asset by
 * the name it is given. A missing asset yields null from the read methods and false from
 * fileExists.
 */
using UnityEngine;

namespace Platform
{
	public class ResourceLoader : IStorage
	{
		public byte[] readFile(string fileName)
		{
			TextAsset textAsset = Resources.Load<TextAsset>(fileName);
			if (textAsset != null)
			{
				return textAsset.bytes;
			}
			return null;
		}
		public string readText(string fileName)
		{
			TextAsset textAsset = Resources.Load<TextAsset>(fileName);
			if (textAsset != null)
			{
				return textAsset.text;
			}
			return null;
		}
		public bool fileExists(string fileName)
		{
			TextAsset textAsset = Resources.Load<TextAsset>(fileName);
			return textAsset != null;
		}
	}
}
