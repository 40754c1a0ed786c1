/*
 * Lists four states with explicit values 0 to 3.
 */
namespace Data.GameObjects
{
	#region Mission

	public enum THStatus
	{
		none = 0,

		active = 1,

		complete = 2,

		sleep = 3
	}
	#endregion
}
