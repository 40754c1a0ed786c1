/*
 * Extension methods on PlayerHero for copying owned heroes and mercenaries, checking level and
 * availability status, timing stamina and hire expiry, and computing level progress. The status
 * predicates build on each other: isEffective combines the locked, recovering, on-duty, rented and
 * in-love checks.
 */
namespace Data.GameObjects
{
    public static class PlayerHeroExtension
    {
        /// <summary>
        /// Builds a new PlayerHero from the listed fields. Values are assigned as they are, not
        /// cloned, and any field not listed keeps its default.
        /// </summary>
        public static PlayerHero copy(this PlayerHero hero)
        {
            return new PlayerHero {
                id = hero.id,
                l = hero.l,
                exp = hero.exp,
                goHero = hero.goHero,
                stamina = hero.stamina,
                stamina_timestamp = hero.stamina_timestamp,
                stamina_left = hero.stamina_left,
                enhancement = hero.enhancement,
                status = hero.status,
                gear_level = hero.gear_level,
                gear = hero.gear,
                gems = hero.gems,
                skillbooks = hero.skillbooks,
                expired_at = hero.expired_at
            };
        }

        /// <summary>
        /// Starts from copy(), then replaces the id with mercId. It builds a fresh goHero from the
        /// factory using heroId and the source's level, enhancement, gear, gems and skillbooks,
        /// then pins experience bounds to 0 and 100. With battlesLeft at the default -1, stamina
        /// stays as copied. Otherwise it becomes battlesLeft times the stamina cost, e.g. 3 battles
        /// at cost 10 gives 30, and 0 gives 0.
        /// </summary>
        public static PlayerHero copyMerc(this PlayerHero hero, string mercId, string heroId, int battlesLeft = -1)
        {
            var goHeroFactory = TheGame.ioc.getClass<Game.IGOHeroFactory>(false);
            var heroesLibrary = TheGame.ioc.getClass<Game.IHeroesLibrary>(false);

            var copiedHero = hero.copy();
            copiedHero.id = mercId;
            copiedHero.expired_at = hero.expired_at;
            copiedHero.goHero = goHeroFactory.getHero(heroId, hero.level, hero.enhanceLevel, hero.gearLevel, hero.gearData, hero.gemsData, hero.skillbooksData);
            copiedHero.goHero.ExpToNextLvl = 100;
            copiedHero.goHero.ExpToCurrentLvl = 0;

            if (battlesLeft > -1) {
                copiedHero.stamina = battlesLeft * heroesLibrary.battleStaminaCost;
            }

            return copiedHero;
        }

        /// <summary>
        /// True only below the maximum level with exp at or above ExpToLevelUp. A max-level hero is
        /// never upgradable, whatever its exp.
        /// </summary>
        public static bool isUpgradable(this PlayerHero playerHero, Game.IHeroesLibrary heroesLibrary)
        {
            return !playerHero.isMaximumLevel(heroesLibrary) && playerHero.exp >= playerHero.goHero.ExpToLevelUp;
        }

        public static bool isMaximumLevel(this PlayerHero playerHero, Game.IHeroesLibrary heroesLibrary)
        {
            return playerHero.l >= heroesLibrary.maximumHeroLevel;
        }

        /// <summary>
        /// False for null, for status none, and for any of the locked, recovery, on_duty, serve or
        /// in_love states. A hired hero with locked status is not counted as locked by isLocked, so
        /// it can still be effective.
        /// </summary>
        public static bool isEffective(this PlayerHero hero)
        {
            return hero != null && 
                !hero.isLocked() && !hero.isRecovering() && 
                !hero.isOnDuty() && !hero.isOnRent() &&
                !hero.inLove() &&
                hero.status != GOHeroStatus.none;
        }

        public static bool isLocked(this PlayerHero hero)
        {
            return hero != null && hero.status == GOHeroStatus.locked && !hero.isHire();
        }

        public static bool inLove(this PlayerHero hero)
        {
            return hero != null && hero.status == GOHeroStatus.in_love;
        }

        /// <summary>
        /// Has no null check, so hero and its goHero must both be non-null. A hero counts as hired
        /// when either expiry is nonzero.
        /// </summary>
        public static bool isHire(this PlayerHero hero)
        {
            return hero.expired_at != 0 || hero.goHero.Expired_at != 0;
        }

        public static bool isRecovering(this PlayerHero hero)
        {
            return hero != null && hero.status == GOHeroStatus.recovery;
        }

        public static bool isOnDuty(this PlayerHero hero)
        {
            return hero != null && hero.status == GOHeroStatus.on_duty;
        }

        public static bool isOnRent(this PlayerHero hero)
        {
            return hero != null && hero.status == GOHeroStatus.serve;
        }

        /// <summary>
        /// Difference from server now. Positive means the moment is still ahead, and zero or
        /// negative means it has passed.
        /// </summary>
        public static long timeUntilNextStamina(this PlayerHero hero, global::Server.IServerTime serverTime)
        {
            return hero.stamina_timestamp - serverTime.nowTimestamp;
        }

        public static long timeUntilHire(this PlayerHero hero, global::Server.IServerTime serverTime)
        {
            return hero.expired_at - serverTime.nowTimestamp;
        }

        public static long timeUntilHire(this GOHero hero, global::Server.IServerTime serverTime)
        {
            return hero.Expired_at - serverTime.nowTimestamp;
        }

        /// <summary>
        /// Float division of exp by ExpToLevelUp, e.g. 50/200 gives 0.25. The result is not
        /// clamped, so it can exceed 1, and a zero divisor gives Infinity or NaN.
        /// </summary>
        public static float levelProgressNormalized(this PlayerHero hero)
        {
            return (float)hero.exp / (float)hero.goHero.ExpToLevelUp;
        }
    }
}
