// Stand-in for the BetterStreamingAssets plugin: reads the files of Application.streamingAssetsPath.
using System.IO;
using UnityEngine;

public static class BetterStreamingAssets
{
	public static void Initialize()
	{
		Directory.CreateDirectory(Application.streamingAssetsPath);
	}

	private static string path(string fileName)
	{
		// Loose files only; the plugin also reads them from inside an Android APK.
		return Path.Combine(Application.streamingAssetsPath, fileName);
	}

	public static byte[] ReadAllBytes(string fileName)
	{
		return File.ReadAllBytes(path(fileName));
	}

	public static string ReadAllText(string fileName)
	{
		return File.ReadAllText(path(fileName));
	}

	public static bool FileExists(string fileName)
	{
		return File.Exists(path(fileName));
	}
}
