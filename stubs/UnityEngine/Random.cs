// Stand-in for the Unity engine (UnityEngine.Random): a seeded System.Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _random = new System.Random();

		/// <summary>
		/// Values follow System.Random's sequence, so a seed gives other numbers than Unity's
		/// generator does for the same seed.
		/// </summary>
		public static void InitState(int seed) { _random = new System.Random(seed); }

		// int: max exclusive; float: max inclusive (as Unity).
		public static int Range(int min, int max) { return min >= max ? min : _random.Next(min, max); }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static float value { get { return (float)(_random.Next(0, (1 << 24) + 1) / (double)(1 << 24)); } }

		public static Vector3 insideUnitSphere
		{
			get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; }
		}

		public static Vector2 insideUnitCircle
		{
			get { Vector2 v; do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; }
		}

		public static Vector3 onUnitSphere { get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f); return v.normalized; } }
		public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
	}
}
