/*
 * Provides path string helpers that accept both '/' and '\' as separators, plus folder operations
 * on disk. The string helpers split, join and compare paths without touching the file system.
 * filesTree lists files through an IWritableStorage, so names are resolved however that storage
 * does it. copyAndReplaceDirectory uses deleteDirectoryRecursive to clear the target before
 * copying.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Platform.Storage
{
	public static class FileUtility
	{
		public readonly static char[] Separators = new char[] { PathSeparator, WindowsPathSeparator };
		public const char PathSeparator = '/';
		public const char WindowsPathSeparator = '\\';

		public static bool isSeparator(char c)
		{
			return c == PathSeparator || c == WindowsPathSeparator;
		}

		public static string combinePath(string left, string right)
		{
			if (String.IsNullOrEmpty(left))
			{
				return right;
			}

			if (String.IsNullOrEmpty(right))
			{
				return left;
			}

			// At most one separator is added, and it is always '/'. "a" and "b" give "a/b", while
			// "a\" and "b" give "a\b".
			char leftEnding = left[left.Length - 1];
			if (isSeparator(leftEnding))
			{
				return left + right;
			}

			return left + PathSeparator + right;
		}

		public static string withoutExtension(this string sourcePath)
		{
			// Cuts at the last dot anywhere in the string, so "img/icon.png" gives "img/icon". A
			// string without a dot is returned unchanged.
			int lastSeparator = sourcePath.LastIndexOf('.');
			if (lastSeparator != -1)
			{
				return sourcePath.Substring(0, lastSeparator);
			}
			return sourcePath;
		}

		public static string onlyFileName(this string sourcePath)
		{
			// "a\b/c.txt" gives "c.txt". A path that ends in a separator gives an empty string.
			int lastSeparator = sourcePath.LastIndexOfAny(Separators);
			if (lastSeparator != -1)
			{
				return sourcePath.Substring(lastSeparator + 1);
			}
			return sourcePath;
		}

		public static string onlyFolderPath(this string sourcePath)
		{
			// A path with no separator gives an empty string, not null. "a/b/c" gives "a/b",
			// without a trailing separator.
			int lastSeparator = sourcePath.LastIndexOfAny(Separators);
			if (lastSeparator == -1)
			{
				return String.Empty;
			}
			return sourcePath.Substring(0, lastSeparator);
		}

		public static bool doesFileNameHaveExtension(this string fileName)
		{
			return fileName.IndexOf('.') != -1;
		}

		public static string appendToPath(this string sourcePath, string pathToAppend)
		{
			return combinePath(sourcePath, pathToAppend);
		}

		public static List<string> filesTree(this IWritableStorage storage)
		{
			return filesTree(storage, storage.writablePath);
		}

		public static List<string> filesTree(this IWritableStorage storage, string path)
		{
			List<string> result = new List<string>();
			filesTree(storage, result, path);
			return result;
		}

		private static void filesTree(IWritableStorage storage, List<string> result, string path)
		{
			result.AddRange(storage.getFiles(path));

			var directories = storage.getDirectories(path);
			for (int i = 0; i < directories.Count; ++i)
			{
				// Each subfolder path is rebuilt from the caller's path plus the folder name, so
				// the storage keeps receiving paths in the form of the first call. Each folder's
				// own files are added before those of its subfolders.
				filesTree(storage, result, path.appendToPath(Path.GetFileName(directories[i])));
			}
		}

		public static string toUnixPath(this string path)
		{
			return path.Replace(WindowsPathSeparator, PathSeparator);
		}

		public static bool isPathRelativeTo(this string path, string basePath)
		{
			// A plain prefix match is not enough; the match must end at a separator. With base
			// "a/b", "a/b/c" qualifies because path[3] is '/', but "a/bc" does not. An empty base
			// or an identical path always qualifies.
			return path.StartsWith(basePath) && (basePath.Length == 0 || path.Length == basePath.Length
				|| isSeparator(basePath[basePath.Length - 1]) || isSeparator(path[basePath.Length]));
		}

		public static string pathRelativeTo(this string path, string basePath)
		{
			if (path.isPathRelativeTo(basePath) && basePath.Length > 0)
			{
				bool isBaseEndingWithSeparator = isSeparator(basePath[basePath.Length - 1]);
				// The extra 1 skips the separator after a base that lacks a trailing one, so
				// "a/b/c" against "a/b" starts at 4 and gives "c". Math.Min keeps an identical
				// path in range, which gives an empty string.
				string result = path.Substring(Math.Min(path.Length, basePath.Length + (isBaseEndingWithSeparator ? 0 : 1)));
				return result;
			}

			return path;
		}

		public static void createDirectoryForFile(string fullPathToFile)
		{
			var directoryPath = Path.GetDirectoryName(fullPathToFile);
			Directory.CreateDirectory(directoryPath);
		}

		public static void deleteDirectoryRecursive(string targetDirectory)
		{
			string[] files = Directory.GetFiles(targetDirectory);
			string[] directories = Directory.GetDirectories(targetDirectory);

			for (int i = 0; i < files.Length; ++i)
			{
				// Resetting attributes lets File.Delete remove read-only files. Folders are
				// emptied depth first, so the final non-recursive Delete finds each one empty.
				File.SetAttributes(files[i], FileAttributes.Normal);
				File.Delete(files[i]);
			}

			for (int i = 0; i < directories.Length; ++i)
			{
				deleteDirectoryRecursive(directories[i]);
			}

			Directory.Delete(targetDirectory, false);
		}

		public static void copyAndReplaceDirectory(string sourcePath, string targetPath)
		{
			// A missing source leaves the target untouched.
			if (!Directory.Exists(sourcePath))
			{
				return;
			}

			// Any folder or file already at the target is removed first. The result then mirrors
			// the source, and File.Copy never meets an existing file.
			if (Directory.Exists(targetPath))
			{
				deleteDirectoryRecursive(targetPath);
			}

			if (File.Exists(targetPath))
			{
				File.Delete(targetPath);
			}

			Directory.CreateDirectory(targetPath);

			string[] files = Directory.GetFiles(sourcePath);
			foreach (string file in files)
			{
				File.Copy(file, Path.Combine(targetPath, Path.GetFileName(file)));
			}

			//Copy directories
			string[] directories = Directory.GetDirectories(sourcePath);
			foreach (string dir in directories)
			{
				copyAndReplaceDirectory(dir, Path.Combine(targetPath, Path.GetFileName(dir)));
			}
		}
	}
}
