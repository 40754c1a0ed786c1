/*
 * Builds reply packets for requests handled by RemoteState, sending each one back to the request's
 * "from" sender.
 */
using System.Collections.Generic;

namespace Server
{
    public partial class RemoteState
    {
        protected Dictionary<string, object> makeReply(Dictionary<string, object> request, Dictionary<string, object> reply)
        {
            var packet = new Dictionary<string, object>(reply);
            // The reply command is the request's command with "re_" in front, e.g. "status"
            // becomes "re_status". A reply that already holds "cmd" or "to" makes Add throw.
            packet.Add("cmd", "re_" + request["cmd"]);
            packet.Add("to", request["from"]);
            return packet;
        }

        protected Dictionary<string, object> makeErrorReply(Dictionary<string, object> request, string errorMessage)
        {
            var packet = new Dictionary<string, object>
            {
                {"cmd", "error"},
                {"to", request["from"]},
                {"text", errorMessage}
            };

            return packet;
        }
    }
}
