/*
 * Plain mutable x, y, z holder that converts to and from a Unity Vector3.
 */
using UnityEngine;

namespace Data
{
	/// <summary>
	/// Точка в пространстве из данных (x, y, z)
	/// </summary>
	public class Position3D
	{
		public float x;
		public float y;
		public float z;

		public Position3D()
		{
		}

		public Position3D(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Position3D(Position3D source) : this(source.x, source.y, source.z)
		{
		}

		/// <summary>
		/// Returns a new instance on each call, so callers may change it freely.
		/// </summary>
		public static Position3D zero()
		{
			return new Position3D(0, 0, 0);
		}

		public Vector3 toVector()
		{
			return new Vector3(x, y, z);
		}

		public static explicit operator Position3D(Vector3 vector)
		{
			return new Position3D(vector.x, vector.y, vector.z);
		}

		public override string ToString()
		{
			// Formats as (x, y, z), for example (1, 2, 0).
			return string.Format("({0}, {1}, {2})", x, y, z);
		}
	}
}
