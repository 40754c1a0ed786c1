/*
 * Counts extra battle events for chosen heroes. addCounter records which hero each counter type
 * follows. The battle generator raises onExtraCounter, and a call counts only when its type was
 * registered with that same hero; a match increments that type in the battle result's extended
 * params. The constructor subscribes to the generator, so counting can start as soon as the object
 * exists.
 */
using System.Collections.Generic;
using Game.Battle.Generator;

namespace Game.Battle
{
    public class BattleExtraCounters
    {
        private const string LogTag = "BattleExtraCounters";

        private Dictionary<string, string> counters = new Dictionary<string, string>();
        private IBattleGenerator _battleGenerator;
        private IBattleResult _battleResult;
        private ILog _log;

        public BattleExtraCounters(IBattleGenerator battleGenerator, IBattleResult battleResult, ILog log)
        {
            _battleGenerator = battleGenerator;
            _log = log;
            _battleResult = battleResult;
            _battleGenerator.onExtraCounter += onExtraCounter;
        }

        public void addCounter(string type, string heroId)
        {
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(heroId))
                return;
            // A later call for the same type replaces the hero, so each type follows at most one
            // hero, and empty input is ignored.
            counters[type] = heroId;
        }

        private void onExtraCounter(string type, string heroId)
        {
            if (counters.ContainsKey(type) && counters[type] == heroId)
            {
                _log.LogFormat(LogTag, "Extra counter: {0} {1}", type, heroId);
                // A missing key is created at 0 before the increment, so the first match stores 1
                // and the second stores 2.
                if (!_battleResult.extended_params.counters.ContainsKey(type))
                    _battleResult.extended_params.counters[type] = 0;
                _battleResult.extended_params.counters[type]++;
            }
        }
    }
}
