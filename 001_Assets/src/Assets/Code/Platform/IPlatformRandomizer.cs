/*
 * Declares picking a random index below a maximum, optionally above a minimum.
 */
namespace Platform
{
	public interface IPlatformRandomizer
	{
		int randomIndex(int maximum);
		int randomIndex(int minimum, int maximum);
	}
}
