/*
 * Builds the "quest_cancel" request; questId is sent in the field id.
 */
namespace Data.Server.Quest
{
    public class SMQuestCancel : SMBase
    {
        public const string CommandName = "quest_cancel";

        public string id;

        public SMQuestCancel(string questId)
            : base(CommandName)
        {
            id = questId;
        }
    }
}
