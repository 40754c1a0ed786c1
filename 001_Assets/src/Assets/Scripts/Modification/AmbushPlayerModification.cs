/*
 * Before battle, adds initiative_mod to the BaseInitiative of every player-side hero, and asks to
 * appear on the intro under "ambush_player". Example: base 10 and mod -2 give 8; each extra call
 * adds the mod again.
 */
using Data.GameObjects;

namespace Game.Battle.Modification
{
    [ModificationAttribute("ambush_player")]
    public class AmbushPlayerModification : Modification
    {
        public AmbushPlayerModification(ILog log) : base(log) { }

        public override bool isShowOnIntro => true;
        public override string introModifier => "ambush_player";

        public override void beforeBattle()
        {
            base.beforeBattle();
            for (int i = 0; i < _heroes.Count; i++)
            {
                if (_heroes[i].Side == HeroSide.Player)
                {
                    _heroes[i].BaseInitiative += _modificationData.initiative_mod;
                }
            }
        }
    }
}
