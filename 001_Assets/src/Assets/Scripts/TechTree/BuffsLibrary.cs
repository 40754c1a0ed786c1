/*
 * Buff templates are loaded from buffs.json by BuffsLibrary, which the initializer registers as
 * ISimpleLibrary<Buff>. Extension methods map a buff type to its localization key and folder. Each
 * buff holds per-level values and optional per-level card data that getHeroExp converts to integer
 * maps.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Platform;
using Platform.Storage;
using Core;

namespace Game.TechTree
{
    public static class BuffExtentions
    {
        /// <summary>
        /// The listed types map to fixed keys; any other type is returned unchanged as its own key.
        /// </summary>
        public static string getBuffLocalizationID(this Buff buff)
        {
            switch (buff.type)
            {
                case "hero_crit":
                    return "BaseCritChance";
                case "hero_hp":
                    return "BaseMaxHealth";
                case "hero_dmg":
                    return "BaseDamage";
                case "battle_point":
                    return "battle_points";
                case "gold":
                    return "cashback_silver";
                case "prem":
                    return "cashback_gold";
            }

            return buff.type;
        }

        /// <summary>
        /// Only the three hero stat types use "hero/stat"; every other type, gold and prem
        /// included, falls back to "dialog/hover".
        /// </summary>
        public static string getBuffLocalizationFolderID(this Buff buff)
        {
            switch (buff.type)
            {
                case "hero_crit":
                case "hero_hp":
                case "hero_dmg":
                    return "hero/stat";
                default:
                    return "dialog/hover";
            }
        }
    }

    public class BuffsLibraryServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<ISimpleLibrary<Buff>, BuffsLibrary>();
        }
    }
    
    public class Buff
    {
        public string type;
        public List<float> levels = new List<float>();
        public List<object> card_levels = new List<object>();

        /// <summary>
        /// Returns null when the index is past the end or the entry is not a string-to-object
        /// dictionary. Otherwise each value is unboxed with (int), so the entry's values must be
        /// boxed ints.
        /// </summary>
        public Dictionary<string, int> getHeroExp(int index)
        {
            if (card_levels == null || card_levels.Count <= index)
            {
                return null;
            }
            var data = card_levels[index] as Dictionary<string, object>;
            if (data == null)
            {
                return null;
            }
            return data.ToDictionary(k => k.Key, v => (int)v.Value);
        }

        public bool hasCardBonus()
        {
            // True only when card_levels exists and has at least one entry.
            return card_levels != null && card_levels.Count > 0;
        }
    }

    public class BuffsLibrary : SimpleLibrary<Buff>
    {
        private const string TemplatesFilePath = "buffs.json";
        
        public BuffsLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
        {
        }
    }
}
