/*
 * Sends a server flag-set message named by the configured event id with value 1, and ends the
 * action only once the server callback fires.
 */
using System;
using Data.Server.Game;


namespace Game.Quest
{
    [ActionData("event", "Send Event", "Send server event with current id")]
    public class SendEventActionData : BaseActionData
    {
        [ActionField("Event name:", 0, 75)] public string eventId;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }


    [Action("event")]
    public class SendEventAction : BaseAction
    {
        Server.IServer _server;

        public SendEventAction(ILog log, Server.IServer server) : base(log)
        {
            _server = server;
        }


        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            var action = actionData as SendEventActionData;
            // actionEnd runs from the response callback, so the quest waits for the server's reply
            // rather than finishing at once.
            _server.sendMessage(new SMFlagSet(action.eventId, 1), x => { actionEnd(); }, false, true);
        }
    }
}
