/*
 * Contract for a catalogue that maps level names to lists of bundle names, with lookups of one
 * bundle or of all bundles of a level.
 */
using System.Collections.Generic;

namespace Platform
{
	/// <summary>
	/// Каталог бандлов по уровням
	/// </summary>
	public interface IAssetsCatalogue
	{
		Dictionary<string, List<string>> catalogue { get; }
		List<string> levels { get; }

		void read();
		string getBundle(string level, string bundle);
		List<string> bundlesForLevel(string level);
		AssetBundles.BundlesCatalogue getCurrentCatalogue();
	}
}
