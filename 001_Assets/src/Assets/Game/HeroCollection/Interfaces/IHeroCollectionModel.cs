/*
 * Declares the player's hero collection: two hero lists, a total weight, and minimum and maximum
 * template params. Upgrades, enhancement with a chosen currency and stamina-recovery skips go to
 * the server, and queries give the recovery time and skip price. heroChangeable returns four
 * answers through out parameters, and onHeroUpdated passes two PlayerHero values.
 */
namespace Game.HeroCollection {
    using System;
    using System.Collections.Generic;

    using Data.GameObjects;

    using Auxiliary;



    public interface IHeroCollectionModel : IServerModel, IDisposable {
        event Action<PlayerHero, PlayerHero> onHeroUpdated;

        List<PlayerHero> heroes { get; }
        List<PlayerHero> allHeroes { get; }
        int collectionWeight { get; }
        GOHeroTemplateParams minimumParams { get; }
        GOHeroTemplateParams maximumParams { get; }

        void heroChangeable(
            PlayerHero hero,
            out bool isUpgradable,
            out bool isEnhanceable,
            out int enhanceNeedLevel,
            out bool isSkippable);

        void clearHeroCollection();
        void upgrade(string heroId);
        void enhance(string heroId, Recompense currency);
        void skipRecover(string heroId);

        long timeUntilFullStamina(PlayerHero playerHero);
        RecompenseHelper skipRecoverPrice(PlayerHero playerHero);
    }
}
