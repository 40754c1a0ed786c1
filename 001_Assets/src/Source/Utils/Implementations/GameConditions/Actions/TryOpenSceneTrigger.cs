/*
 * Ends on a "try_open_screen" event whose payload equals data.sceneName exactly.
 */
using Core;

namespace Game.Quest
{
    /// <summary>
    /// Ждет попытки открыть экран sceneName (событие "try_open_screen")
    /// </summary>
    [Action("try_open_scene_trigger")]
    public class TryOpenSceneTrigger : BaseTrigger
    {
        public TryOpenSceneTrigger(ILog log, IEventDispatcher eventDispatcher)
            : base(log, eventDispatcher)
        {
        }

        protected override string triggerName
        {
            get { return "try_open_screen"; }
        }

        protected override void eventExecuted(object obj)
        {
            TryOpenSceneTriggerData data = _actionData as TryOpenSceneTriggerData;
            // A payload that is not a string becomes null and matches only a null sceneName.
            if (obj as string == data.sceneName)
                base.eventExecuted(obj);
        }
    }
}
