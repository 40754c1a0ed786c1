/*
 * Builds a name-to-ability registry once, at construction, by scanning its own assembly for types
 * marked with AbilityAttribute and creating each one through its (ILog, RandomWithChance)
 * constructor. getAbility then looks up by name and returns null for unknown names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Game.Battle.Generator
{
    public class HeroAbilityFactory
    {
        const string LogTag = "HeroAbilityFactory";

        ILog _log;
        RandomWithChance _rand;

        /// <summary>
        /// One instance per name, created at load; a repeated ability name makes Add throw during
        /// construction.
        /// </summary>
        Dictionary<string, IHeroAbility> _abilities = new Dictionary<string, IHeroAbility>();

        public HeroAbilityFactory(ILog log, RandomWithChance rand)
        {
            _log = log;
            _rand = rand;
            loadAllAbilities();
        }

        void loadAllAbilities()
        {
            _log.Log(LogTag, "Load abilities", false);
            Assembly assembly = GetType().Assembly;
            Type[] types = assembly.GetTypes();
            for (int i = 0; i < types.Length; ++i)
            {
                object[] attributes = types[i].GetCustomAttributes(typeof(AbilityAttribute), true);
                for (int j = 0; j < attributes.Length; ++j)
                {
                    // A type carrying several AbilityAttribute entries gets a separate instance
                    // registered for each one.
                    object newAbility = types[i].GetConstructor(new Type[] { typeof(ILog), typeof(RandomWithChance) }).Invoke(new object[] { _log, _rand });
                    _abilities.Add((attributes[j] as AbilityAttribute).AbilityName, newAbility as IHeroAbility);
                }
            }
            _log.Log(LogTag, "Abilities loaded", false);
        }

        /// <summary>
        /// Returns the same instance on every call, so state left by an earlier setUp stays on it
        /// until the next setUp.
        /// </summary>
        public IHeroAbility getAbility(string abilityName) => _abilities.ContainsKey(abilityName) ? _abilities[abilityName] : null;
    }
}
