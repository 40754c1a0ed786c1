namespace Game.Auxiliary {
    using UnityEngine;


    using Data.GameObjects;



    /// <summary>
    /// Настоящие ИД валют не менятьть! Много где завязано!
    /// </summary>
    public enum Recompense {
        /// <summary>
        /// none is -1, so default(Recompense) is gold (0), not none.
        /// </summary>
        none = -1,
        gold = 0,
        premium = 1,
        vip_points = 2,
        exp = 3,
        hero_exp = 4,
        inventory = 5,
        battle_points = 6,
        autobattle_points = 7,
        clan_points = 8,
        clan_rating = 9,
        tech_points = 10,
        level_up = 11,
        enhancement = 12,
        gear_level = 13,
        

    }



	/// <summary>
	/// A default RecompenseInfo has every flag false, isEmpty included, so it does not report
	/// itself as empty.
	/// </summary>
	public struct RecompenseInfo {
		public bool isEmpty;
	    /// <summary>
	    /// Содержит валюту
	    /// </summary>
	    public bool hasCurrency;
		/// <summary>
		/// Содержит предмет
		/// </summary>
		public bool hasClaimable;
		/// <summary>
		/// Содержит опыт
		/// </summary>
		public bool hasExperience;
	    /// <summary>
	    /// Содержит инвентарь
	    /// </summary>
	    public bool hasInventory;
	    /// <summary>
	    /// Содержит опыт героя
	    /// </summary>
	    public bool hasHeroExperience;
		/// <summary>
		/// Содержит повышение уровня
		/// </summary>
		public bool hasLevelUp;
		public bool hasStash;
		/// <summary>
		/// Содержит рейтинг
		/// </summary>
		public bool hasRating;
	    public bool hasMinus;
	}
    
}
