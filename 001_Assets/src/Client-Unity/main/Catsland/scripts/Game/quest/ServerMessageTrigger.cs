/*
 * Quest trigger that finishes when the server sends a command whose name equals the configured
 * message name. Execute subscribes to the server's data event after the base setup, and
 * shutdownActions removes that subscription before the base teardown, so the handler does not
 * outlive the trigger.
 */
using Core;
using Server;
using System.Collections.Generic;

namespace Game.Quest
{
    [Action("server_message_received")]
    public class ServerMessageTrigger : BaseTrigger
    {
        private IServer _server;

        public ServerMessageTrigger(ILog log, IEventDispatcher eventDispatcher, IServer server)
            : base(log, eventDispatcher)
        {
            _server = server;
        }

        private ServerMessageTriggerData data
        {
            get
            {
                return (ServerMessageTriggerData)_actionData;
            }
        }

        override public void Execute(object actionData)
        {
            base.Execute(actionData);
            _server.onData += checkMessageName;
        }

        protected override void shutdownActions(bool isHardShutdown = false)
        {
            _server.onData -= checkMessageName;
            base.shutdownActions(isHardShutdown);
        }

        private void checkMessageName(string command, Dictionary<string, object> serverMessage)
        {
            // Exact, case-sensitive comparison of the command name; the message body is never
            // inspected.
            if (command == data.messageName)
            {
                eventExecuted(null);
            }
        }
    }
}
