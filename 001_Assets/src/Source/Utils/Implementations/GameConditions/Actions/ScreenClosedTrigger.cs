/*
 * Ends on a "screen_closed" event whose string payload contains data.screenId.
 */
using Core;

namespace Game.Quest
{
    /// <summary>
    /// Ждет закрытия экрана, в имени которого есть screenId (событие "screen_closed")
    /// </summary>
    [Action("close_screen_trigger")]
    public class ScreenClosedTrigger : BaseTrigger
    {
        public ScreenClosedTrigger(ILog log, IEventDispatcher eventDispatcher)
            : base(log, eventDispatcher)
        {
        }

        protected override string triggerName
        {
            get { return "screen_closed"; }
        }

        protected override void eventExecuted(object obj)
        {
            ScreenClosedTriggerData data = _actionData as ScreenClosedTriggerData;
            string screenName = obj as string;
            // This is a substring match, so with screenId "shop" a payload "shop_main" also
            // matches. Null payloads and payloads that are not strings are skipped.
            if (screenName != null && screenName.Contains(data.screenId))
                base.eventExecuted(obj);
        }
    }
}
