/*
 * Catalogue data read from bundles.json: ordered levels, bundle names per level, and bundle names
 * excluded per level.
 */
using System.Collections.Generic;

namespace Platform.AssetBundles
{
    public class BundlesCatalogue
    {
        public List<string> levels;

        public Dictionary<string, List<string>> bundles;

        public Dictionary<string, List<string>> bundles_exception = new Dictionary<string, List<string>>();

        // картинки, загруженные из бандлов каталога, выгружаются (после обновления данных)
        public void clearImageLoaderCache()
        {
            // Unloads every unused asset in Unity, not only images from this catalogue's bundles.
            UnityEngine.Resources.UnloadUnusedAssets();
        }
    }
}
