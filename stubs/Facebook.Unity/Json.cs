// Stand-in for the Facebook SDK (Facebook.MiniJSON): imported by two game files that use nothing from it.
namespace Facebook.MiniJSON
{
	public static class Json
	{
	}
}
