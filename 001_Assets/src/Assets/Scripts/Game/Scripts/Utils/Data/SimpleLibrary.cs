/*
 * Holds templates of type T, read from one JSON file through ISimpleStorage and keyed by id. The
 * first call to keys, itemById or find loads the file through update, which can also be called
 * later to reload it. loadLibrary creates each T through its parameterless constructor and merges
 * the entry's dictionary into it; a subclass can point at a nested section by overriding rootName
 * or replace loading entirely.
 */
using System;
using System.Collections.Generic;
using Platform.Storage;

namespace Game
{
	/// <summary>
	/// Библиотека шаблонов из json-файла: { "<id>": { ...шаблон... }, ... }
	/// Загружается при первом обращении, перечитывается в update()
	/// </summary>
	public class SimpleLibrary<T> : ISimpleLibrary<T>
		where T : class
	{
		protected const string LogTag = "SimpleLibrary";

		protected readonly ILog _log;
		protected readonly ISimpleStorage _simpleStorage;
		protected readonly string _libraryFilePath;

		private Dictionary<string, T> _library;
		private List<string> _keys;

		public SimpleLibrary(ILog log, ISimpleStorage simpleStorage, string libraryFilePath)
		{
			_log = log;
			_simpleStorage = simpleStorage;
			_libraryFilePath = libraryFilePath;
		}

		/// <summary>
		/// Ключ, под которым в файле лежат шаблоны (null - шаблоны в корне файла)
		/// </summary>
		protected virtual string rootName
		{
			get { return null; }
		}

		public List<string> keys
		{
			get
			{
				loadIfNeeded();
				return _keys;
			}
		}

		public T itemById(string id)
		{
			loadIfNeeded();
			T item;
			// A null id returns null instead of letting TryGetValue throw.
			if (id == null || !_library.TryGetValue(id, out item))
			{
				return null;
			}
			return item;
		}

		public T find(Predicate<T> predicate, out string key)
		{
			loadIfNeeded();
			// Returns the first match in dictionary enumeration order, its key through the out
			// parameter; with no match both are null.
			foreach (var pair in _library)
			{
				if (predicate(pair.Value))
				{
					key = pair.Key;
					return pair.Value;
				}
			}
			key = null;
			return null;
		}

		public void update()
		{
			Dictionary<string, T> library = loadLibrary();
			// A failed load is logged and replaced by an empty library, so later calls don't retry
			// and every lookup returns null.
			if (library == null)
			{
				_log.LogErrorFormat(LogTag, "Can't load library {0} from {1}", typeof(T).Name, _libraryFilePath);
				library = new Dictionary<string, T>();
			}
			_library = library;
			// keys is a new snapshot list on each update.
			_keys = new List<string>(_library.Keys);
		}

		protected virtual Dictionary<string, T> loadLibrary()
		{
			Dictionary<string, object> data = _simpleStorage.readJson(_libraryFilePath);
			if (data == null)
			{
				return null;
			}

			if (rootName != null)
			{
				// A missing root key or a root that is not an object gives null, which update
				// logs.
				data = data.ContainsKey(rootName) ? data[rootName] as Dictionary<string, object> : null;
				if (data == null)
				{
					return null;
				}
			}

			var library = new Dictionary<string, T>();
			foreach (var pair in data)
			{
				var itemData = pair.Value as Dictionary<string, object>;
				if (itemData == null)
				{
					// Top-level values that are not objects are skipped.
					continue;
				}
				// Activator.CreateInstance needs a public parameterless constructor and throws
				// otherwise.
				var item = (T)Activator.CreateInstance(typeof(T));
				Common.MergeObject.mergeObject(item, itemData);
				library.Add(pair.Key, item);
			}
			return library;
		}

		private void loadIfNeeded()
		{
			if (_library == null)
			{
				update();
			}
		}
	}
}
