using System;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Помечает класс способности героя именем способности (по нему HeroAbilityFactory находит способность).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class AbilityAttribute : Attribute
    {
        public AbilityAttribute(string abilityName)
        {
            AbilityName = abilityName;
        }

        public string AbilityName { get; private set; }
    }
}
