/*
 * Ends on the first "sequence_end" event whatever its payload, because the base eventExecuted
 * calls actionEnd without any check.
 */
using Core;

namespace Game.Quest
{
    /// <summary>
    /// Ждет конца боевой последовательности (событие "sequence_end")
    /// </summary>
    [Action("sequence_end_trigger")]
    public class SequenceEndTrigger : BaseTrigger
    {
        public SequenceEndTrigger(ILog log, IEventDispatcher eventDispatcher)
            : base(log, eventDispatcher)
        {
        }

        protected override string triggerName
        {
            get { return "sequence_end"; }
        }
    }
}
