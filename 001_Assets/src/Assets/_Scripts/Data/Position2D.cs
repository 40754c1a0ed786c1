using UnityEngine;

namespace Data
{
	/// <summary>
	/// Точка на плоскости из данных (x, y)
	/// </summary>
	public class Position2D
	{
		public float x;
		public float y;

		public Position2D()
		{
		}

		public Position2D(Position2D source)
		{
			x = source.x;
			y = source.y;
		}

		public Vector2 toVector()
		{
			return new Vector2(x, y);
		}
	}
}
