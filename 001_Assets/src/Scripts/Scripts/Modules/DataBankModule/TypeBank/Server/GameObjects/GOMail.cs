namespace Data.GameObjects.Chat
{
	#region Chat
	/// <summary>
	/// Возможность отправить карту
	/// </summary>
	public enum DonateStatus
	{
		/// <summary>
		/// Разрешено
		/// </summary>
		possible,

		/// <summary>
		/// Уже запрошена
		/// </summary>
		cardOnRequest,

		/// <summary>
		/// Превышен по кол-ву
		/// </summary>
		alldonateLimit,

		/// <summary>
		/// Превышена по редкости
		/// </summary>
		raritydonateLimit,

		/// <summary>
		/// Нет карты
		/// </summary>
		haventCard
	}

	public enum MessageType
	{
		/// <summary>
		/// request is 0 and none is 1, so default(MessageType) is request, not none.
		/// </summary>
		request,
		none,
		message,
		service
	}

	public enum RoomType
	{
		none = -1,
		clan = 20,
		division = 100,
		@private = 400,
		noob = 30,
		region = 10,
		@global = 0
	}

	public enum Status
	{
		/// <summary>
		/// sent is 0, so a default Status reads as sent.
		/// </summary>
		sent,
		reported,
		moderated,
		not_moderated
	}
	#endregion
}
