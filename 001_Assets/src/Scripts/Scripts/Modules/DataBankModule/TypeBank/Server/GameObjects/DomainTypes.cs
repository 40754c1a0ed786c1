using Data.Server;


namespace Data.GameObjects
{
	#region  Abilities

	/// <summary>
	/// Values are implicit, 0 (Active) to 5 (Special), so inserting a member renumbers the ones
	/// after it.
	/// </summary>
	public enum AbilityType
	{
		/// <summary>
		/// Обычный бафф
		/// </summary>
		Active,

		/// <summary>
		/// пасивный. свойства героя
		/// </summary>
		Passive,

		/// <summary>
		/// Эффект фракции
		/// </summary>
		Faction,

		/// <summary>
		/// атака
		/// </summary>
		Attack,

		/// <summary>
		/// фри атака
		/// </summary>
		FreeAttack,

		/// <summary>
		/// особое умение
		/// </summary>
		Special
	}

	#endregion

    #region Buffs

	/// <summary>
	/// Passive is 2 here and in BuffType, but 1 in AbilityType; the names match, the types and
	/// numbers do not.
	/// </summary>
	public enum BuffSubtype
	{
		/// <summary>
		/// атака
		/// </summary>
		Attack,

		/// <summary>
		/// защита
		/// </summary>
		Defend,

		/// <summary>
		/// пасивный
		/// </summary>
		Passive
	}

	/// <summary>
	/// Тип баффа
	/// </summary>
	public enum BuffType
	{
		/// <summary>
		/// (+)
		/// </summary>
		Positive,

		/// <summary>
		/// (-)
		/// </summary>
		Negative,

		/// <summary>
		/// свойство
		/// </summary>
		Passive,

		/// <summary>
		/// такика - перемещение
		/// </summary>
		Tactic,

		/// <summary>
		/// Modifier is 4, between Tactic (3) and Buff (5).
		/// </summary>
		Modifier,

		/// <summary>
		/// бафф
		/// </summary>
		Buff
	}

	#endregion
	#region Hero

	/// <summary>
	/// Фракция
	/// </summary>
	public enum GOHeroFaction
	{
		/// <summary>
		/// Пират
		/// </summary>
		pirate,

		/// <summary>
		/// Индеец
		/// </summary>
		native,

		/// <summary>
		/// англичанин
		/// </summary>
		eng,

		/// <summary>
		/// Испанец
		/// </summary>
		spanish,

		/// <summary>
		/// скелетон
		/// </summary>
		skeleton,

		/// <summary>
		/// дефолт
		/// </summary>
		neutral,

		/// <summary>
		/// для дебуга
		/// </summary>
		debug = 101,

		/// <summary>
		/// Неопределенный тип пехотинца
		/// </summary>
		undefined = 102
	}

	/// <summary>
	/// Фракция с рандомом
	/// </summary>
	public enum GOHeroFactionWithRandom
	{
		/// <summary>
		/// Пират
		/// </summary>
		pirate,

		/// <summary>
		/// Индеец
		/// </summary>
		native,

		/// <summary>
		/// англичанин
		/// </summary>
		eng,

		/// <summary>
		/// Испанец
		/// </summary>
		spanish,

		/// <summary>
		/// скелетон
		/// </summary>
		skeleton,

		/// <summary>
		/// дефолт
		/// </summary>
		neutral,

		/// <summary>
		/// random is 6. The first six members match GOHeroFaction's values, so casting between the
		/// two holds for them; GOHeroFaction's debug and undefined (101, 102) have no counterpart
		/// here.
		/// </summary>
		random
	}

	/// <summary>
	/// Редкость
	/// </summary>
	public enum GOHeroRarity
	{
		/// <summary>
		/// Обычный
		/// </summary>
		common,

		/// <summary>
		/// Необычный
		/// </summary>
		uncommon,

		/// <summary>
		/// Редкий
		/// </summary>
		rare,

		/// <summary>
		/// Легендарный
		/// </summary>
		legendary,

		/// <summary>
		/// Эпик
		/// </summary>
		epic,

		/// <summary>
		/// Для дебуга
		/// </summary>
		debug = 101
	}

	/// <summary>
	/// Статусы героя
	/// </summary>
	public enum GOHeroStatus
	{
		/// <summary>
		/// none is -1, so default(GOHeroStatus) is open (0), not none.
		/// </summary>
		none = -1,

		/// <summary>
		/// Открыт
		/// </summary>
		open = 0,

		/// <summary>
		/// Доступен
		/// </summary>
		available = 1,

		recovery = 2,

		/// <summary>
		/// Занят
		/// </summary>
		on_duty = 3,

		/// <summary>
		/// Обслуживание
		/// </summary>
		serve = 4,

		/// <summary>
		/// Влюблен
		/// </summary>
		in_love = 5,

		/// <summary>
		/// Закрыт
		/// </summary>
		locked = 6,

		/// <summary>
		/// Нанят (наёмник)
		/// </summary>
		hire = 7,

		/// <summary>
		/// Values are explicit from -1 to 9; a new status takes the next free number, 10.
		/// </summary>
		casted = 8,

		// в хранилище
		storage = 9
	}
	#endregion

	#region inventory

	/// <summary>
	/// все нужные типы инвнтаря.
	/// ВСЕГДА СМОТРИТЕ В БД ! БД НАДЁЖНЕЕ!
	/// </summary>
	public enum GOInventoryType
	{
		//обычные предметы, как правило сьедаются.
		gear_item = 1,

		/// <summary>
		/// Values 1, 2 and 4 are separate bits, so a combination stays distinct from each member.
		/// </summary>
		gear_gem = 2,

		gear_skillbook = 4,

		// руны: камни снаряжения и книги умений
		gear_rune = gear_gem,
		/// <summary>
		/// gear_rune and spell_rune share values 2 and 4 with gear_gem and gear_skillbook; ToString
		/// on such a value may give either name, so compare values, not names.
		/// </summary>
		spell_rune = gear_skillbook,
		/// <summary>
		/// 2 | 4 = 6, covering gems and skillbooks but not gear_item. There is no Flags attribute,
		/// and no member is 0.
		/// </summary>
		gem_inventory = gear_rune | spell_rune
    }
    #endregion
    #region news

	/// <summary>
	/// Типы новостей
	/// </summary>
	public enum GONewsType
	{
		/// <summary>
		/// unknown is 0, so an unset value reads as unknown.
		/// </summary>
		unknown = 0,

		feature = 1,

		alert = 2,

		dmessage = 3,

		announcement = 4,

		ladder = 5,

		reward = 6,

		lost_reward = 7
    }
		
	/// <summary>
	/// Подтип новости
	/// </summary>
	public enum GONewsSubtype
	{
		//нет подтипа
		unknown = 0,

		//Патчнот
		patchnote = 1,

		vita_news = 2,

		//обновление магазинов
		shop_update = 3,

		//объявление о новом корабле
		new_ship = 4,

		//объявление о новом герое
		new_hero = 5,

		holyday_offer = 6,

		//недоступны соц сети
		no_social = 7,

		maintainance = 8,

		direct_message = 9,

		event_mercenary = 10,

		event_treasure_hunt = 11,

		//начало еженедельного турнира
		weekly_start = 12,

		//конец еженедельного турнира
		weekly_end = 13,

		//смена лидера клана
		clan_change_leader = 14,

		user_change_leader = 15,

		/// <summary>
		/// Declared out of numeric order: 18 to 21 come before 16 and 17. Only the numbers count;
		/// the next free one is 22.
		/// </summary>
		tournaments = 18,
		weekly = 19,

		clan_salary = 20,
		booster_unopen = 21,
		/// <summary>
		/// treasure_hunt (16) and mercenary (17) are separate from event_treasure_hunt (11) and
		/// event_mercenary (10).
		/// </summary>
		treasure_hunt = 16,
		mercenary = 17
    }
    #endregion
    #region missions

	/// <summary>
	/// Сторона героя в битве
	/// </summary>
	public enum HeroSide
	{
		/// <summary>
		/// Player is 0, so a default HeroSide is Player.
		/// </summary>
		Player,

		Enemy
	}
    #endregion
	#region core

	/// <summary>
	/// Values 0 to 3 match THStatus member by member; run and expire (4, 5) exist only here. They
	/// are distinct types, so moving a value across needs a cast.
	/// </summary>
	public enum SchedulerStatus
	{
		none = 0,

		active = 1,

		complete = 2,

		sleep = 3,

		run = 4,

		expire = 5
	}
	#endregion
}
