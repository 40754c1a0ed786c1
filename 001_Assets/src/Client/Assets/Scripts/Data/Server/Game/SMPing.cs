/*
 * Builds the "ping" request, which carries no arguments.
 */
namespace Data.Server.Game {
    public class SMPing : SMBase {
        public const string CommandName = "ping";

        public SMPing() : base(CommandName) { }
    }
} // Data.Server.Game
