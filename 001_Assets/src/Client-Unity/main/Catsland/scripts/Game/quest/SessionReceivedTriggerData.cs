/*
 * Declares data for the client quest trigger keyed "session_received_trigger", holding the session
 * number that SessionReceivedTrigger compares with the game's sessionNumber.
 */
namespace Game.Quest
{
    [ActionDataAttribute("session_received_trigger", "Other/Trigger/Session Received Trigger", "")]
    public class SessionReceivedTriggerData : BaseActionData
    {
        [ActionField("Session:", 0, 75)]
        public int session;

        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
