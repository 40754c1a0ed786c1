/*
 * Loads ModificationData entries from "battle_modifiers.json" through the SimpleLibrary base,
 * using the given disk storage.
 */
using Platform.Storage;

namespace Game.Battle.Modification
{
    public class ModificationLibrary: SimpleLibrary<ModificationData>
    {
        private const string TemplatesFilePath = "battle_modifiers.json";
        
        public ModificationLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
        {
            
        }
    }
}
