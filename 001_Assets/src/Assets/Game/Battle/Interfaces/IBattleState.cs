/*
 * A battle state yields its next step, the sequence query for a given step, and the state type to
 * move to next.
 */
namespace Game.Battle {
    using Data.Battle;
    using Game.Sequences;

    public interface IBattleState {
        BattleStep getNextStep();
        SequenceQuery getSequenceQuery(BattleStep step);
        BattleStateType getNextState();

        void setupGesture(ISpecialGesture gesture, object additionalData = null);
    }
}
