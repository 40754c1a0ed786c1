/*
 * Plain data holder for one battle's arena name, attack probability and mode flags.
 */
namespace Game.Battle
{
    public class BattleSettings
    {
        public string arenaName;

        public int attackProbability;

        public bool isUseTactics;
        public bool isUseFatality;
        public bool canSurrend;
        public bool isHardMode;
    }
}
