/*
 * Loads the clan country list from clan_countries.json when constructed. If the read returns null,
 * an empty list is used instead.
 */
using System.Collections.Generic;
using Platform.Storage;
using Common;

public class ClanCountries
{
    private const string FilePath = "clan_countries.json";

    public ClanCountries(ILog log, ISimpleDiskStorage simpleStorage)
    {
        var settings = simpleStorage.readObject<ClanCountriesFile>(FilePath);

        countries = (settings != null) ? settings.objects : new List<string>();
    }

    public List<string> countries { get; private set; }

    private class ClanCountriesFile
    {
        public List<string> objects;
    }
}
