/*
 * Exposes the battle's parameter data through one read-only property.
 */
namespace Game.Battle {
    public interface IBattleParameters {
        BattleParametersData parameters { get; }
    }
}
