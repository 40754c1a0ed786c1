/*
 * Builds the "user_change_name" request; the new name travels in the field called value.
 */
namespace Data.Server.Game
{
    public class SMChangeName : SMBase
    {
		public const string CommandName = "user_change_name";
		
		public string value;

		public SMChangeName(string value) : base(CommandName) {
			this.value = value;
		}
    }
}
