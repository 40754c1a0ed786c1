/*
 * Tags a Modification subclass with the name that ModificationFactory registers and looks it up
 * by.
 */
using System;

namespace Game.Battle.Modification
{
    public class ModificationAttribute : Attribute
    {
        private string _modificationName;

        public ModificationAttribute(string modificationName)
        {
            _modificationName = modificationName;
        }

        public string ModificationName => _modificationName;
    }
}
