/*
 * Declares the shapes of ship tech-tree templates and loads them by ship id from tech_tree.json
 * through SimpleLibrary. Each TechTree keys its buff templates by buff name. The model and
 * presenter read each levels row with index 0 as the duration and index 1 as the price.
 */
using System.Collections.Generic;
using Platform.Storage;

namespace Game.TechTree
{
    public class TechTreeBuff
    {
        public List<Requirements.Requirement> reqs;
        public int min_level;
        public int max_level;
        public int hide_reqs;
        public List<List<object>> levels;
    }

    public class TechTree
    {
        public string ship_name;
        public int unlock_time;
        public Auxiliary.RecompenseHelper ship_price;
        public Dictionary<string, TechTreeBuff> buffs;
    }

    public class TechTreeLibrary : SimpleLibrary<TechTree>
    {
        private const string TemplatesFilePath = "tech_tree.json";

        public TechTreeLibrary(ILog log, ISimpleDiskStorage simpleStorage) : 
            base(log, simpleStorage, TemplatesFilePath)
        {
        }
    }
}
