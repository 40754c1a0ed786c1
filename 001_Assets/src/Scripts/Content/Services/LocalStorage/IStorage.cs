/*
 * Extends read-only IStorage with a writable root path and with write, delete, size and listing
 * operations. Writes report a bool result, while removals return nothing.
 */
using UnityEngine;
using System.Collections.Generic;


public interface IWritableStorage : IStorage
{

	string writablePath { get; }

	void createDirectory(string path);
	bool writeFile(string fileName, byte[] data);
	bool writeText(string fileName, string text);

	void removeFile(string fileName);
	void removeDirectory(string directoryPath);

	long fileSize(string filePath);
	long directorySize(string directoryPath);

	List<string> getFiles(string path);
	List<string> getDirectories(string path);
}
