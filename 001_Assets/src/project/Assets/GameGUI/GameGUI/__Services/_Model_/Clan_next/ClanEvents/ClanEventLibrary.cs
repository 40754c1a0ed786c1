/*
 * Loads clan event templates from storage and defines the classes those templates are read into.
 * ClanEventLibrary passes the fixed "clans.json" path and both storage services to its
 * DirectoryLibrary base. It overrides rootName and getDir, and getDir takes the event directory
 * from a ClanCatalogue's events section. A ClanEventTemplate holds troop stages of heroes, the
 * text shown on the client, and range tables stored either on the template itself or per league
 * tier.
 */
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Platform.Storage;

namespace Game.Clan.Event
{
	public class ClanEventLibraryServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            // Anything that resolves ISimpleLibrary<ClanEventTemplate> through the container
            // receives a ClanEventLibrary.
            ioc.register<ISimpleLibrary<ClanEventTemplate>, ClanEventLibrary>();
        }
    }
    
    public class ClanEventCatalogue
	{
		public string dir = null;
	}
	
	public class ClanCatalogue
	{
		public ClanEventCatalogue events = null;
	}

	public class ClanEventLibrary : DirectoryLibrary<ClanEventTemplate, ClanCatalogue>
	{
		/// <summary>
		/// This path is handed unchanged to the DirectoryLibrary constructor, together with the log
		/// and both storage services.
		/// </summary>
		private const string TemplatesFilePath = "clans.json";

		public ClanEventLibrary(
			ILog log,
			ISimpleDiskStorage simpleStorage,
			IWritableStorage writableStorage)
			: base(log, simpleStorage, writableStorage, TemplatesFilePath)
		{
		}
		
		protected override string rootName
		{
			get { return "events"; }
		}

		protected override string getDir(object obj)
		{
			// The argument must be a ClanCatalogue whose events section is filled in, because the
			// method reads the nested dir field directly.
			return (obj as ClanCatalogue).events.dir;
		}
	}

    public class ClanEventHero
    {
        public string id = null;
        public int l;
        public int enhancement;
        public int gear_level;

        //Выводим в конечную структуру, для единобразия структур вещей из боя и клановых
        public List<GearData> gear;
        public List<GearData> gems;
        public List<GearData> skillbooks;
    }

    public class ClanEventTroop
    {
        public List<ClanEventHero> troops = null;

        public int progress_points;
    }

    public class ClanEventTemplateClient
    {
        public string arena = null;
        public string location = null;
        public string title = null;
        public string description = null;
        public string goal_title = null;
    }

    public class LeagueClanEventTemplate
    {
        public List<List<object>> ranges;
    }

    public class ClanEventTemplate
    {
        public string ident = null;
        public int duration = 0;
        public string region = null;
        public ClanEventType type;
        public List<ClanEventTroop> stages = null;
        public ClanEventTemplateClient client = null;
        public Dictionary<string, LeagueClanEventTemplate> league_tiers = null;

        // top_ranked event props
        public List<List<object>> ranges;

        /// <summary>
        /// Ranges set on the template win; league_tiers is read only when they are null. For
        /// example, with ranges null and currentLeague "gold", it returns
        /// league_tiers["gold"].ranges, and a league missing from the map makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public List<List<object>> getCurrentRanges(string currentLeague)
        {
	        return ranges != null ? ranges : league_tiers[currentLeague].ranges;
        }
        
    }
}
