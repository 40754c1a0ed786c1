// Stand-in for the Cinema Director runtime (RevertInfo: the state an item keeps to revert it; only named by the game).
namespace CinemaDirector.Helpers
{
	public class RevertInfo
	{
	}
}
