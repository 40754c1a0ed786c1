/*
 * Builds the "view_direct_message" request carrying the id of the message given to the
 * constructor.
 */
namespace Data.Server.Game
{
    public class SMDirectMessageRead : SMBase
    {
		public const string CommandName = "view_direct_message";
		
		public string message_id;

		public SMDirectMessageRead(string message_id) : base(CommandName) {
			this.message_id = message_id;
        }
    }
}
