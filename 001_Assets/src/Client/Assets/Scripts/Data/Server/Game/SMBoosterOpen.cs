/*
 * Builds the "booster_open" request, passing the command name to SMBase and storing the given id
 * in a public field.
 */
namespace Data.Server.Game
{
    public class SMBoosterOpen : SMBase
    {
        public const string CommandName = "booster_open";

        public string id;

        public SMBoosterOpen(string id) : base(CommandName)
        {
            this.id = id;
        }
    }
}
