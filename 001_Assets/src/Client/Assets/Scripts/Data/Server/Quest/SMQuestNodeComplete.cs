/*
 * Builds the "quest_node_actions_complete" request, pairing a quest id (id) with one of its nodes
 * (node).
 */
namespace Data.Server.Quest
{
    public class SMQuestNodeComplete : SMBase
    {
        public const string CommandName = "quest_node_actions_complete";

        public string id;

        public string node;

        public SMQuestNodeComplete(string questId, string questNode) : base(CommandName)
        {
            id = questId;
            node = questNode;
        }
    }
}
