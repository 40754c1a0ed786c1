/*
 * Reads battle_parameters.json once, when constructed, through disk storage and exposes the
 * resulting data object without a public setter.
 */
using Platform.Storage;

namespace Game.Battle {
    /// <summary>
    /// Параметры боя, прочитанные из battle_parameters.json.
    /// </summary>
    public class BattleParameters : IBattleParameters {
        private const string FilePath = "battle_parameters.json";

        public BattleParameters(ISimpleDiskStorage simpleStorage) {
            parameters = simpleStorage.readObject<BattleParametersData>(FilePath);
        }

        public BattleParametersData parameters { get; private set; }
    }
}
