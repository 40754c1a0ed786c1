/*
 * Builds a dictionary by reading a catalogue object of type L from the catalogue file path, then
 * reading every file in that catalogue's directory as a T. The catalogue and entries are read
 * through the simple disk storage, while the file listing comes from the writable storage. Each
 * entry is keyed by its file name without extension. getDir is virtual so subclasses can take the
 * directory from a catalogue type other than LibraryCatalogue.
 */
using System.Collections.Generic;
using Platform.Storage;
using UnityEngine;

namespace Game
{
    public class DirectoryLibrary<T, L> : SimpleLibrary<T> where T : class, new() where L : class, new()
    {
        protected readonly IWritableStorage _writableStorage;

        public DirectoryLibrary(
            ILog log,
            ISimpleDiskStorage simpleStorage,
            IWritableStorage writableStorage,
            string catalogueNameFilePath) : base(log, simpleStorage, catalogueNameFilePath)
        {
            _writableStorage = writableStorage;
        }

        protected override Dictionary<string, T> loadLibrary()
        {
            L catalogue = _simpleStorage.readObject<L>(_libraryFilePath);

            // A missing or unreadable catalogue yields null rather than an empty library.
            if (catalogue == null)
            {
                return null;
            }

            List<string> files = _writableStorage.getFiles(getDir(catalogue));

            Dictionary<string, T> library = new Dictionary<string, T>();

            for (int i = 0; i < files.Count; i++)
            {
                // The read path is rebuilt as dir/name.json whatever the listed extension was,
                // e.g. a listed "dir/a.txt" is read from "dir/a.json".
                string fileName = FileUtility.withoutExtension(FileUtility.onlyFileName(files[i]));
                string filePath = FileUtility.appendToPath(getDir(catalogue), fileName + ".json");

                T data = _simpleStorage.readObject<T>(filePath);

                // Unreadable entries are logged and skipped so one bad file does not abort the
                // load.
                if (data == null)
                {
                    _log.LogErrorFormat(LogTag, "Can't read data from file {0}", filePath);
                    continue;
                }

                // Dictionary.Add throws if two listed files share a name once extensions are
                // stripped, e.g. a.json and a.txt.
                library.Add(fileName, data);
            }

            return library;
        }

        protected virtual string getDir(object obj)
        {
            return (obj as LibraryCatalogue).dir;
        }
    }
}
