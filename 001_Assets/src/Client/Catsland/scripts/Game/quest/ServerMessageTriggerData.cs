/*
 * Declares the data for the "server_message_received" client trigger: the message name that
 * ServerMessageTrigger compares with each incoming server command.
 */
namespace Game.Quest
{
    [ActionDataAttribute("server_message_received", "Other/Server Message Trigger", "")]
    public class ServerMessageTriggerData : BaseActionData
    {
        [ActionField("Message name:", 0, 75)]
        public string messageName;

        override public QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
