/*
 * Holds battle tuning values read from battle_parameters.json. These cover the scene timescale
 * ramp, QTE success coefficients and free-attack chance bounds, rage factors, fatality chance, AI
 * target and ability probabilities, suspension lists and per-gesture settings keyed by string.
 */
using System.Collections.Generic;

namespace Game.Battle {
    /// <summary>
    /// Параметры боя из battle_parameters.json: скорость сцен, QTE, ярость, приостановка боя, настройки жестов.
    /// </summary>
    public class BattleParametersData {
        public float startBattleTimescale;
        public float endBattleTimescale;
        public float battleTimescaleStep;

        public float SuccessEVCoef1;
        public float SuccessEVCoef2;
        public float SuccessEVCoef3;

        public float QTEminChanceFreeAttack;
        public float QTEmaxChanceFreeAttack;

        public float attackRage;
        public float rageConst;
        public float rageIncrFactor;
        public float rageDamageFactor;
        /// <summary>
        /// Collection fields start as empty collections rather than null.
        /// </summary>
        public List<float> rageRarityFactor = new List<float>();

        public float fatalityChance;

        // выбор цели и способностей ИИ (BattleGeneratorAI)
        public float attackProbability;
        public float maxProbability;
        public float randomAbilityChance;
        public int heroesCountForAOEAbility;
        public float probAoeSingle;
        public float probBuffAttack;
        public float randomRepeatAbilityChance;

        public List<int> suspend_time = new List<int>();
        public List<int> suspend_count = new List<int>();

        public Dictionary<string, GestureSettings> gestures = new Dictionary<string, GestureSettings>();
    }
}
