/*
 * Loads the bundle catalogue from bundles.json and answers which bundle paths belong to a level.
 * read must run first, because every other member reads _catalogue. bundlesForLevel treats the
 * levels list as an order in which each level includes those before it. It joins their bundle
 * lists, drops exception bundles and returns sorted "level/bundle" paths.
 */
using Common;
using Platform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Platform.AssetBundles
{
    public class AssetsCatalogue : IAssetsCatalogue
    {
        private const string LogTag = "AssetsCatalogue";

        private const string CatalogueFileName = "bundles.json";

        private ILog _log;
        private IWritableStorage _storage;
        private IStreamingAssetsStorage _streamingAssetsStorage;
        private IJsonToDictionary _jsonToDict;

        private BundlesCatalogue _catalogue;

        public AssetsCatalogue(ILog log, IWritableStorage storage, IStreamingAssetsStorage streamingAssetsStorage, IJsonToDictionary jsonToDict)
        {
            _log = log;
            _storage = storage;
            _streamingAssetsStorage = streamingAssetsStorage;
            _jsonToDict = jsonToDict;
        }

        public Dictionary<string, List<string>> catalogue
        {
            // A new dictionary with the same keys, but its value lists are the catalogue's own, so
            // changes to them reach the catalogue.
            get { return new Dictionary<string, List<string>>(_catalogue.bundles); }
        }

        public List<string> levels
        {
            get { return new List<string>(_catalogue.levels); }
        }

        public void read()
        {
            _log.LogFormat(LogTag, "Reading {0}...", CatalogueFileName);

            // readFile returns null when the file is empty or cannot be parsed, which leaves
            // _catalogue null.
            _catalogue = readFile<BundlesCatalogue>(CatalogueFileName);
        }

        public string getBundle(string level, string bundle)
        {
            // Returns the level and bundle joined by FileUtility.appendToPath; a level missing
            // from the catalogue, or a bundle not listed for that level, gives null.
            if (_catalogue.bundles.ContainsKey(level))
            {
                List<string> bundles = _catalogue.bundles[level];
                if (bundles.Contains(bundle))
                {
                    return FileUtility.appendToPath(level, bundle);
                }
            }

            return null;
        }

        public BundlesCatalogue getCurrentCatalogue()
        {
            return _catalogue;
        }

        public List<string> bundlesForLevel(string level)
        {
            // A level not in the ordered list gives null, not an empty list.
            int index = _catalogue.levels.IndexOf(level);
            if (index == -1)
            {
                return null;
            }

            List<string> levels = new List<string>();
            List<string> bundles = new List<string>();

            // Gathers every level from the first up to the requested one; e.g. with levels [base,
            // menu, battle], asking for menu gathers base and menu. A level with no bundles entry
            // is logged and skipped.
            for (int i = 0; i <= index; i++)
            {
                string levelName = _catalogue.levels[i];
                if (!_catalogue.bundles.ContainsKey(levelName))
                {
                    _log.LogErrorFormat(LogTag, "Can't find bundles for level {0}", levelName);
                    continue;
                }

                levels.Add(levelName);

                if (levelName == level)
                {
                    break;
                }
            }

            for (int i = 0; i < levels.Count; i++)
            {
                List<string> levelBundles = new List<string>(_catalogue.bundles[levels[i]]);

                // Exceptions of every gathered level apply to each level's list, so a name
                // excluded under menu is also removed from base's bundles.
                removeExceptionBundles(ref levelBundles, levels);

                // ConvertAll runs at once, so the lambda sees the current i.
                bundles.AddRange(levelBundles.ConvertAll(x => FileUtility.appendToPath(levels[i], x)));
            }

            // Sorting merges all levels into one alphabetical list, so level order is not kept.
            bundles.Sort();
            return bundles;
        }

        private T readFile<T>(string fileName) where T : class, new()
        {
            string text;

            // A copy shipped in StreamingAssets wins over one in writable storage.
            if (_streamingAssetsStorage.fileExists(fileName))
            {
                _log.LogFormat(LogTag, "Reading {0} from StreamingAssets...", fileName);

                text = _streamingAssetsStorage.readText(fileName);
            }
            else
            {
                text = _storage.readText(fileName);
            }

            if (string.IsNullOrEmpty(text))
            {
                _log.LogErrorFormat(LogTag, "Can't read data from file {0}", fileName);

                return null;
            }

            T bundles;
            try
            {
                var json = _jsonToDict.parse(text);
                bundles = json.asObject<T>();
            }
            catch
            {
                _log.LogErrorFormat(LogTag, "Can't parse data from file {0}", fileName);

                bundles = null;
            }

            return bundles;
        }

        private void removeExceptionBundles(ref List<string> bundles, List<string> levels)
        {
            // Nothing is removed when the catalogue has no exception map.
            if (_catalogue.bundles_exception == null)
            {
                return;
            }

            for (int i = 0; i < levels.Count; ++i)
            {
                var level = levels[i];
                if (!_catalogue.bundles_exception.ContainsKey(level))
                {
                    continue;
                }

                var bundlesExcep = _catalogue.bundles_exception[level];
                int count = bundles.RemoveAll(x => bundlesExcep.Contains(x));
                _log.LogFormat(LogTag, "removed '{0}' bundles for level '{1}' for bundles_exception group reason", count, level);
            }
        }
    }
}
