using Data.GameObjects;


namespace Data.GameObjects
{
	public enum MarketSort
	{
		/// <summary>
		/// none is -1, so default(MarketSort) is cost (0), not none.
		/// </summary>
		none = -1,

		//сортировать по цене
		cost = 0,

		//сортировать по рейтингу
		weight = 1
	}

	/// <summary>
	/// none is 0, so an unset MarketType reads as none.
	/// </summary>
	public enum MarketType
	{
		//нет такого магазина
		none = 0,

		//магазин ПРОДАЖ героев
		sell = 1,

		//склад героев
		market = 2,

		clan = 3,

		heroes = 4
    }

	/// <summary>
	/// статус магазина продажи героев
	/// </summary>
	public enum MarketStatus
	{
		//не определён
		none = 0,

		//открыт для подбора героев
		open = 1,

		show = 2,

		//заблокирован
		locked = 3,

		//достигнут лимит
		limit_reached = 4,

		/// <summary>
		/// Values are explicit, 0 to 7, and new statuses go after withoutHero.
		/// </summary>
		no_mercenaries = 5,

		mercenaries_send_nobody = 6,

		//рынка нет среди рынков сервера
		withoutHero = 7
    }

	public enum MercError
	{
		wrongPrice,

		noneBattles
	}

	/// <summary>
	/// none is 0, so a default MercResultStatus reads as none.
	/// </summary>
	public enum MercResultStatus
	{
		none,

		send_to_srv,

		success
	}
}
