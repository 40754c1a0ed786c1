using System;
using UnityEngine;

namespace GameGraphics
{
	/// <summary>
	/// Плоскость океана сцены. Её высота - уровень воды для плавучести кораблей,
	/// карта берегов (shoremapBounds, относительно плоскости) - область моря, где корабли ходят.
	/// </summary>
	public class PlaneOcean : MonoBehaviour
	{
		[Serializable]
		public class ShoremapSettings
		{
			public Bounds shoremapBounds;
		}

		public ShoremapSettings shoremapSettings = new ShoremapSettings();
	}
}
