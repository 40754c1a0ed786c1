/*
 * Three quality levels, numbered 0 (Low) through 2 (High).
 */
namespace GameGraphics
{
	public enum Quality
	{
		Low,
		Medium,
		High
	}
}
