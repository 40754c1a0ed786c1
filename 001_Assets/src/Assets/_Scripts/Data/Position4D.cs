/*
 * Mutable x, y, z plus a fourth value w. Conversions to Position3D and Vector3 drop w, while
 * constructing from a Vector3 or Position3D takes w as an argument.
 */
using UnityEngine;

namespace Data
{
	/// <summary>
	/// Точка в пространстве и четвёртое значение w (угол поворота или поле зрения камеры)
	/// </summary>
	public class Position4D
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Position4D()
		{
		}

		/// <summary>
		/// w defaults to 0, which the explicit Vector3 conversion relies on.
		/// </summary>
		public Position4D(float x, float y, float z, float w = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public Position4D(Vector3 position, float w) : this(position.x, position.y, position.z, w)
		{
		}

		public Position4D(Position3D position, float w) : this(position.x, position.y, position.z, w)
		{
		}

		public Position3D toPosition3D()
		{
			return new Position3D(x, y, z);
		}

		public Vector3 toVector()
		{
			return new Vector3(x, y, z);
		}

		public static Position4D operator +(Position4D left, Position4D right)
		{
			// Adds all four components, so (1, 0, 0, 90) + (0, 2, 0, 10) gives (1, 2, 0, 100).
			return new Position4D(left.x + right.x, left.y + right.y, left.z + right.z, left.w + right.w);
		}

		public static explicit operator Position4D(Vector3 vector)
		{
			return new Position4D(vector.x, vector.y, vector.z);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2}, {3})", x, y, z, w);
		}
	}
}
