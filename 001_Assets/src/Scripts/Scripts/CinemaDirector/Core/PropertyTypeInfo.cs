namespace CinemaDirector
{
	/// <summary>
	/// Stores information about a types of property.
	/// </summary>
	public enum PropertyTypeInfo
	{
		Color,
		Double,
		Float,
		Int,
		Long,
		/// <summary>
		/// None sits in the middle with an implicit value of 5; default(PropertyTypeInfo) is Color
		/// (0), not None.
		/// </summary>
		None,
		Quaternion,
		Vector2,
		Vector3,
		Vector4,
	}
}
