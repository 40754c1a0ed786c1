/*
 * Builds the "quest_available" request; questId is sent in the field id.
 */
namespace Data.Server.Quest
{
    public class SMQuestAvailable : SMBase
    {
        public const string CommandName = "quest_available";

        public string id;

        public SMQuestAvailable(string questId)
            : base(CommandName)
        {
            id = questId;
        }
    }
}
