/*
 * Builds the "game_start" request; state_name stays null when the parameterless constructor is
 * used.
 */
namespace Data.Server.Game
{
    public class SMGameStart : SMBase
    {
        public const string CommandName = "game_start";

        public string state_name;

        public SMGameStart() : base(CommandName)
        {
        }

        public SMGameStart(string stateName) : base(CommandName)
        {
            state_name = stateName;
        }
    }
}
