/*
 * Holds three read-only flags saying whether the free, premium and real-money offer rewards are
 * available, set once in the constructor.
 */
namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventRewardState
    {
        public readonly bool freeAvalible;
        public readonly bool premAvalible;
        public readonly bool offerAvalible;

        public FactionEventRewardState(bool freeAvalible, bool premAvalible, bool offerAvalible)
        {
            this.freeAvalible = freeAvalible;
            this.premAvalible = premAvalible;
            this.offerAvalible = offerAvalible;
        }
    }
}
