namespace Data.GameObjects
{
	/// <summary>
	/// online is 0, so an unset ProfileStatus reads as online.
	/// </summary>
	public enum ProfileStatus
	{
		/// <summary>
		/// нормальное состояние
		/// </summary>
		online,

		/// <summary>
		/// не в сети
		/// </summary>
		offline,

		/// <summary>
		/// забанен
		/// </summary>
		banned
	}

	public enum GOVIPStatusType
	{
		Collection,
		Payment
	}
}
