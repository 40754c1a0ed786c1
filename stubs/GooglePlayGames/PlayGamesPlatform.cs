// Stand-in for the Google Play Games plugin: a plain stand-in, no sign-in service; the player is never signed in.
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public bool IsAuthenticated()
		{
			return false;
		}
	}
}
