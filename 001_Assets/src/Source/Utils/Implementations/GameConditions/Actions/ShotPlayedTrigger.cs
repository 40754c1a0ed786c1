/*
 * Ends on a "new_shot_played" event whose payload equals data.shotName.
 */
using Core;

namespace Game.Quest
{
    /// <summary>
    /// Ждет начала шота shotName (событие "new_shot_played" с именем катсцены шота)
    /// </summary>
    [Action("shot_played")]
    public class ShotPlayedTrigger : BaseTrigger
    {
        public ShotPlayedTrigger(ILog log, IEventDispatcher eventDispatcher)
            : base(log, eventDispatcher)
        {
        }

        protected override string triggerName
        {
            get { return "new_shot_played"; }
        }

        protected override void eventExecuted(object obj)
        {
            ShotPlayedTriggerData data = _actionData as ShotPlayedTriggerData;
            // The comparison is exact and case-sensitive. A payload that is not a string becomes
            // null and matches only a null shotName.
            if (obj as string == data.shotName)
                base.eventExecuted(obj);
        }
    }
}
