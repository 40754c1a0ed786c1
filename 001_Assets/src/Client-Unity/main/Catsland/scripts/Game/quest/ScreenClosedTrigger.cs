/*
 * Declares the data for the client quest trigger keyed "close_screen_trigger", holding the id of
 * the screen it concerns.
 */
namespace Game.Quest
{
    [ActionDataAttribute("close_screen_trigger", "UI/Trigger/Close Screen Trigger", "")]
    public class ScreenClosedTriggerData : BaseActionData
    {
        [ActionField("Screen Id:", 0, 75)]
        public string screenId;

        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
