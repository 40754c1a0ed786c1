/*
 * Builds the "quest_activate" request; questId is sent in the field id.
 */
namespace Data.Server.Quest
{
    public class SMQuestActivate : SMBase
    {
        public const string CommandName = "quest_activate";

        public string id;

        public SMQuestActivate(string questId)
            : base(CommandName)
        {
            id = questId;
        }
    }
}
