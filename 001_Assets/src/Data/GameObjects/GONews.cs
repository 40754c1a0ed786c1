using System.Collections.Generic;
using Game.Auxiliary;

namespace Data.GameObjects
{
	/// <summary>
	/// Класс любой новости
	/// </summary>
	public class GONewsFeed
	{
		/// <summary>
		/// Дата последнего прочтения игроком новостей
		/// </summary>
		public long last_news_read_time;

		/// <summary>
		/// Список новостей
		/// </summary>
		public Dictionary<string, GONewsFeedEvent> list;
	}

	/// <summary>
	/// Любая новость
	/// </summary>
	public class GONewsFeedEvent
	{
		/// <summary>
		/// Дата создания новости
		/// </summary>
		public long created_at;

		/// <summary>
		/// Дата начала событий
		/// </summary>
		public long start_time;

		/// <summary>
		/// Дата окончания событий
		/// </summary>
		public long expiration_time;

		/// <summary>
		/// Идентификатор картинки
		/// </summary>
		public string img_id;

		/// <summary>
		/// Сообщение новости
		/// </summary>
		public string message;

		/// <summary>
		/// Короткое сообщение новости
		/// </summary>
		public string short_message;

		/// <summary>
		/// Ид новости
		/// </summary>
		public string linked_id;

		/// <summary>
		/// Id игрока кому пришло сообщение
		/// </summary>
		public long user_id;

		/// <summary>
		/// Тип новости
		/// </summary>
		public string type;

		/// <summary>
		/// Подтип новости
		/// </summary>
		public string subtype;

		/// <summary>
		/// Данные связанные с новостью
		/// </summary>
		public GONewsFeedEventData data;

		/// <summary>
		/// Нет ли ограничений на сбор вознаграждения со страницы новостей
		/// </summary>
		public bool isRewardClaimable { get { return expiration_time <= 0; } }

		/// <summary>
		/// Есть ли вознаграждение на новости
		/// </summary>
		public bool hasReward { get { return data != null && data.reward_info != null && !data.reward_info.isListEmpty; } }

		/// <summary>
		/// Время для отображения
		/// </summary>
		public long show_time { get { return start_time > 0 ? start_time : created_at; } }

		/// <summary>
		/// Получить тип новости в виде выбранной енумераци
		/// </summary>
		/// <returns></returns>
		public GONewsType getType()
		{
			GONewsType result = GONewsType.unknown;
			// An out argument is always written by the callee, so what a failed parse leaves in
			// result is decided by Common.Utils.tryParseEnum.
			Common.Utils.tryParseEnum(type, out result);
			return result;
		}

		/// <summary>
		/// Получить поадтип новости в виде выбранной енумераци
		/// </summary>
		/// <returns></returns>
		public GONewsSubtype getSubtype()
		{
			// Same rule as getType: the out argument replaces the initial value.
			GONewsSubtype result = GONewsSubtype.unknown;
			Common.Utils.tryParseEnum(subtype, out result);
			return result;
		}
	}

	/// <summary>
	/// Данные новости события
	/// </summary>
	public class GONewsFeedEventData
	{
		/// <summary>
		/// Данные о наградах за события новости
		/// </summary>
		public RecompenseHelper reward_info;

		/// <summary>
		/// Категория магазина, после которой надо переходить на новость
		/// </summary>
		public string shop_category;

		/// <summary>
		/// Ид буста, после которой надо переходить на новость
		/// </summary>
		public string booster_id;
	}
}
