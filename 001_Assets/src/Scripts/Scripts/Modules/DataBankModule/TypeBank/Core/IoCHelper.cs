/*
 * Builds an instance of T with dependencies taken from the game-wide container TheGame.ioc.
 */
namespace Core
{
	public static class IoCHelper
	{
		public static T instantiate<T>(params object[] parameters)
			where T : class
		{
			return IoCUtility.instantiateWithDependencies<T>(TheGame.ioc, parameters);
		}
	}
}
