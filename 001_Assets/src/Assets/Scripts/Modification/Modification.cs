/*
 * Base class for battle modifications, with every display flag off and the "general" intro key.
 * setUp must run before beforeBattle, or subclasses read a null hero list. ModificationFactory
 * hands out one shared instance per name, so each setUp call replaces the heroes and data left by
 * the previous one.
 */
using System.Collections.Generic;
using Data.GameObjects;

namespace Game.Battle.Modification
{
    public class Modification : IModification
    {
        protected List<GOHero> _heroes;
        protected ModificationData _modificationData;

        public Modification(ILog log)
        {

        }

        public virtual bool isShowOnIntro => false;
        public virtual bool isShowOnDodge => false;
        public virtual bool isShowOnDamage => false;

        public virtual string introModifier => "general";

        public void setUp(List<GOHero> heroes, ModificationData modificationData)
        {
            _modificationData = modificationData;
            _heroes = heroes;
        }

        public virtual void beforeBattle()
        {
            
        }
    }
}
