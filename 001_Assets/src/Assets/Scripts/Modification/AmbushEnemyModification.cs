/*
 * Before battle, adds initiative_mod to the BaseInitiative of every enemy-side hero, and asks to
 * appear on the intro under "ambush_enemy". Example: base 10 and mod 3 give 13; each extra call
 * adds the mod again.
 */
using Data.GameObjects;

namespace Game.Battle.Modification
{
    [ModificationAttribute("ambush_enemy")]
    public class AmbushEnemyModification : Modification
    {
        public AmbushEnemyModification(ILog log) : base(log) { }

        public override bool isShowOnIntro => true;
        public override string introModifier => "ambush_enemy";

        public override void beforeBattle()
        {
            base.beforeBattle();
            for (int i = 0; i < _heroes.Count; i++)
            {
                if (_heroes[i].Side == HeroSide.Enemy)
                {
                    _heroes[i].BaseInitiative += _modificationData.initiative_mod;
                }
            }
        }
    }
}
