/*
 * Lists three season states, valued 0 to 2 in declaration order.
 */
namespace Data.GameObjects.League
{
	public enum SeasonStatus
	{
		prepared,
		run,
		finished
	}
}
