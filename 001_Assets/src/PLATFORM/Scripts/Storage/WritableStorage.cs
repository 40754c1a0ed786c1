/*
 * Reads and writes files under a base directory that baseDirectory takes lazily from the
 * platform's persistent path. Reads, writes, existence checks and listings resolve names against
 * that base, while fileSize and removeDirectory use the path they are given. Writes create any
 * missing folders first and turn IO failures into a logged error and a false result. Reads return
 * null for an absent file. directorySize walks the tree through forAllFilesAndDirectories, which
 * lists each level through getFiles and getDirectories.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Platform.Storage
{
	public class WritableStorage : IWritableStorage
	{
		private const string LogTag = "WritableStorage";
		private readonly ILog _log;
		private readonly IPlatformStuff _platformStuff;

		private string _baseDirectory;

		public WritableStorage(ILog log, IPlatformStuff platformStuff)
		{
			_log = log;
			_platformStuff = platformStuff;
		}

		public string baseDirectory
		{
			get
			{
				// The path is cached after the first read. A null persistent path is asked for
				// again on the next read.
				if (_baseDirectory == null)
				{
					_baseDirectory = _platformStuff.persistentPath;
				}
				return _baseDirectory;
			}
		}

		public string writablePath
		{
			get
			{
				// Unlike baseDirectory, this getter creates the folder and any missing parents
				// before returning it.
				if (!Directory.Exists(baseDirectory))
				{
					Directory.CreateDirectory(baseDirectory);
				}
				return baseDirectory;
			}
		}

		public void createDirectory(string path) 
		{
			var directoryPath = Path.Combine(baseDirectory, path);
			Directory.CreateDirectory(directoryPath);
		}

		public byte[] readFile(string fileName)
		{
			var path = baseDirectory.appendToPath(fileName);
			// A missing file yields null rather than an exception, but other read failures still
			// throw.
			if (!fileExists(fileName))
			{
				return null;
			}

			return File.ReadAllBytes(path);
		}

		public string readText(string fileName)
		{
			var path = baseDirectory.appendToPath(fileName);
			if (!fileExists(fileName))
			{
				return null;
			}

			return File.ReadAllText(path);
		}

		public bool writeFile(string fileName, byte[] data )
		{
			var path = baseDirectory.appendToPath(fileName);
			FileUtility.createDirectoryForFile(path);
			try
			{
				// FileMode.Create truncates an existing file, so the new bytes fully replace the
				// old content. Only an IOException becomes a false result; other exceptions reach
				// the caller.
				FileStream file = File.Open(path, FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
				file.Write(data, 0, data.Length);
				file.Close();
			}
			catch (IOException io)
			{
				_log.LogErrorFormat(LogTag, "Local storage writing error: {0}", io.ToString());
				return false;
			}
			return true;
		}

		public bool writeText(string fileName, string text)
		{
			var path = baseDirectory.appendToPath(fileName);
			FileUtility.createDirectoryForFile(path);
			try
			{
				FileStream file = File.Open(path, FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
				// Closing the writer flushes its buffer into the stream before the stream itself
				// is closed.
				StreamWriter sw = new StreamWriter(file);
				sw.Write(text);
				sw.Close();
				file.Close();
			}
			catch (IOException io)
			{
				_log.LogErrorFormat(LogTag, "Local storage writing error: {0}", io.ToString());
				return false;
			}
			return true;
		}

		public void removeFile(string fileName)
		{
			if (!fileExists(fileName))
			{
				return;
			}

			var path = Path.Combine(baseDirectory, fileName);
			File.Delete(path);
		}

		public void removeDirectory(string directoryPath)
		{
			Directory.Delete(directoryPath, true);
		}

		public bool fileExists(string fileName)
		{
			var path = Path.Combine(baseDirectory, fileName);
			return File.Exists(path);
		}

		public long fileSize(string filePath)
		{
			FileInfo info = new FileInfo(filePath);
			return info.Length;
		}

		public long directorySize(string directoryPath)
		{
			long result = 0;
			// Only files add to the total; folders are visited so that the walk can reach their
			// contents.
			forAllFilesAndDirectories(directoryPath, (path, isDirectory) =>
			{
				if (!isDirectory)
				{
					result += fileSize(path);
				}
			});
			
			return result;
		}

		public List<string> getFiles(string relativePath)
		{
			var path = Path.Combine(baseDirectory, relativePath);
			// Directory.GetFiles returns paths prefixed with the combined folder, not bare names.
			return new List<string>(Directory.GetFiles(path));
		}

		public List<string> getDirectories(string relativePath)
		{
			var path = Path.Combine(baseDirectory, relativePath);
			return new List<string>(Directory.GetDirectories(path));
		}

		/// <summary>
		/// Each level reports its files first, then reports each subfolder and descends into it
		/// right away. Subfolder paths arrive already prefixed, and Path.Combine keeps them
		/// unchanged when they are rooted.
		/// </summary>
		void forAllFilesAndDirectories(string path, System.Action<string, bool> action)
		{
			List<string> allFiles = getFiles(path);
			List<string> allDirectories = getDirectories(path);

			foreach (var file in allFiles)
			{
				action(file, false);
			}

			foreach (var directory in allDirectories)
			{
				action(directory, true);
				forAllFilesAndDirectories(directory, action);
			}
		}
	}
}
