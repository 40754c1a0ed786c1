/*
 * Each test gets a fresh instance, so the constructor starts the game through GameStart.run, takes
 * the writable storage and JSON reader from its container and removes any tests folder left
 * behind. Every test therefore begins with no files there, then works on real files and the game's
 * own JSON parser.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Platform;
using UnityEngine;
using Xunit;

namespace Game.Tests.Utilities
{
	/// <summary>Real files under Application.persistentDataPath (WritableStorage) and the JSON reader/writer of the game.</summary>
	public class StorageTests
	{
		private readonly IWritableStorage _storage;
		private readonly IJsonToDictionary _json;

		public StorageTests()
		{
			global::Core.IIoC ioc = GameStart.run();
			_storage = ioc.getClass<IWritableStorage>();
			_json = ioc.getClass<IJsonToDictionary>();
			if (Directory.Exists(Path.Combine(_storage.writablePath, "tests")))
			{
				_storage.removeDirectory(Path.Combine(_storage.writablePath, "tests"));
			}
		}

		[Fact]
		public void a_file_written_into_new_folders_reads_back_from_the_persistent_path_until_removed()
		{
			Assert.True(_storage.writeText("tests/save/profile.json", "{\"gold\":5}"));

			// A relative path lands under the data folder of the persistent path.
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "data", "tests", "save", "profile.json")));
			Assert.Equal("{\"gold\":5}", _storage.readText("tests/save/profile.json"));
			Assert.Equal(Encoding.UTF8.GetBytes("{\"gold\":5}"), _storage.readFile("tests/save/profile.json"));

			_storage.removeFile("tests/save/profile.json");
			Assert.False(_storage.fileExists("tests/save/profile.json"));
			// Once the file is removed, both reads give null rather than throwing.
			Assert.Null(_storage.readText("tests/save/profile.json"));
			Assert.Null(_storage.readFile("tests/save/profile.json"));
		}

		[Fact]
		public void a_folder_size_counts_the_files_of_every_subfolder_and_a_rewrite_replaces_the_content()
		{
			_storage.writeFile("tests/cache/a.bin", new byte[10]);
			_storage.writeFile("tests/cache/x/y/b.bin", new byte[7]);
			_storage.writeFile("tests/cache/x/y/b.bin", new byte[3]);

			// 13 is 10 plus 3: the 3-byte write replaced the 7-byte one, and the nested x/y folder
			// is included.
			Assert.Equal(13, _storage.directorySize("tests/cache"));
			// Only direct children count here: a.bin is the one file and x is the one folder.
			Assert.Single(_storage.getFiles("tests/cache"));
			Assert.Single(_storage.getDirectories("tests/cache"));
		}

		[Fact]
		public void json_parses_to_dictionaries_lists_and_the_narrowest_number_and_serializes_fields_back()
		{
			Dictionary<string, object> data = _json.parse("{\"a\":{\"b\":[1,5000000000,1.5,\"s\",true,null]}}");
			List<object> list = (List<object>)((Dictionary<string, object>)data["a"])["b"];

			// 1 fits an int, 5000000000 exceeds the int range and becomes a long, and 1.5 becomes
			// a double.
			Assert.Equal(new object[] { 1, 5000000000L, 1.5, "s", true, null }, list);
			Assert.Null(_json.parse(""));
			Assert.Equal(7, _json.parse(_json.serialize(new Chest { name = "gold", count = 7 }))["count"]);
		}

		public class Chest
		{
			public string name;
			public int count;
		}
	}
}
