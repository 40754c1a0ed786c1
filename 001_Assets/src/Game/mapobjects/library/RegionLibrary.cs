/*
 * Region templates are loaded from regions.json through DirectoryLibrary and registered with the
 * IoC container as ISimpleLibrary<RegionTemplate>. RegionTemplate holds the parsed fields, and
 * RegionWrapper pairs a template with a region's state.
 */
using System.Collections.Generic;
using Core;
using Data;
using Data.GameObjects;
using Game.MapObjects.Data;
using Game.Mission;
using Platform.Storage;
using UnityEngine;

namespace Game.MapObjects.Library
{
    public class RegionTemplate
    {
        public string id;
        public string name;
        public List<Dictionary<string, string>> open_actions;
		public string pvp_building1;
		public string pvp_building2;
        public string complete_quest;
        public string root_mission;

        /// <summary>
        /// Scans open_actions in order and returns the value of the first action that has a
        /// "mission_start" key, or null when none has one. A failed TryGetValue resets
        /// openMissionId to null, so no extra reset is needed.
        /// </summary>
        public string opensMission
        {
            get
            {
                string openMissionId = null;
                foreach (var action in open_actions)
                {
                    if (action.TryGetValue("mission_start", out openMissionId))
                    {
                        break;
                    }
                }

                return openMissionId;
            }
        }
    }

    public class RegionWrapper
    {
        public RegionState region;
        public RegionTemplate regionTemplate;
    }

    public class RegionLibraryServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<ISimpleLibrary<RegionTemplate>, RegionLibrary>();
        }
    }

    public class RegionLibrary : DirectoryLibrary<RegionTemplate, LibraryCatalogue>
    {
        /// <summary>
        /// A relative file name handed to the base library, which resolves it against its storages.
        /// </summary>
        private const string TemplatesFilePath = "regions.json";

        public RegionLibrary(ILog log, ISimpleDiskStorage simpleStorage, IWritableStorage writableStorage)
            : base(log, simpleStorage, writableStorage, TemplatesFilePath)
        {
        }
    }
}
