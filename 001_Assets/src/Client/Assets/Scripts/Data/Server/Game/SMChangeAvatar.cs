/*
 * Builds the "user_change_avatar" request, carrying the avatar string given to the constructor.
 */
namespace Data.Server.Game
{
    public class SMChangeAvatar : SMBase
    {
		public const string CommandName = "user_change_avatar";
		
		public string avatar;
		
		public SMChangeAvatar(string avatar) : base(CommandName) {
			this.avatar = avatar;
		}
    }
}
