/*
 * On construction, scans every type in this assembly for ModificationAttribute and creates one
 * instance of each tagged type through its constructor taking ILog, keyed by the attribute's name.
 * getModification returns that same shared instance to every caller, or null for an unknown name.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Game.Battle.Modification
{
    public class ModificationFactory
    {
        private const string LogTag = "ModificationFactory";
        
        private ILog _log;
        private Dictionary<string, IModification> _modification = new Dictionary<string, IModification>();

        public ModificationFactory(ILog log)
        {
            _log = log;
            loadAllModifications();
        }

        private void loadAllModifications()
        {
            _log.Log(LogTag, "Load modifications", false);
            var asm = GetType().Assembly;
            var allTypes = asm.GetTypes();
            for (int j = 0; j < allTypes.Length; j++)
            {
                var attributes = allTypes[j].GetCustomAttributes(typeof(ModificationAttribute), true);
                for (int i = 0; i < attributes.Length; i++)
                {
                    // A tagged type without an ILog constructor makes GetConstructor return null,
                    // so Invoke throws. A name used twice makes Dictionary.Add throw. Either one
                    // stops the factory from being built.
                    object instance = allTypes[j].GetConstructor(new Type[] { typeof(ILog) }).Invoke(new object[] { _log });
                    _modification.Add((attributes[i] as ModificationAttribute).ModificationName, instance as IModification);
                }
            }
            _log.Log(LogTag, "Modifications loaded", false);
        }

        public IModification getModification(string modificationName)
        {
            if (!_modification.ContainsKey(modificationName))
            {
                return null;
            }
            return _modification[modificationName];
        }
    }
}
