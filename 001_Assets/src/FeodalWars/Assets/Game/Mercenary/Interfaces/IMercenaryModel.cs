/*
 * Declares a mercenary library exposing one template, and a server model for a timed mercenary
 * event with a market. The model rents a hero out at a price, hires one for a battle count from a
 * holder and market, changes prices, requests a price range, filters markets and claims rewards.
 * It lists market, hire, ended and available heroes. Events report event, market and data updates
 * and the outcomes of rents and hires.
 */
namespace Game.Mercenary {
    using System;
    using System.Collections.Generic;

    using Data.GameObjects;

    using Requirements;
    using Game.Auxiliary;



    public interface IMercenaryLibrary {
        MercenaryTemplate mercTemplate { get; }
    }



    public interface IMercenaryModel : IServerModel, IRequirementExtractor, IDisposable {
        event Action onEventUpdate;
        event Action onEventEnd;

        event Action onRentSuccess;
        event Action onHireSuccess;
        event Action<MercError> onHireError;

        event Action onMarketUpdate;
        event Action onMercInfoUpdate;
        event Action onDataUpdate;
        event Action<string, Helpers.RentPrice> onMercPrepareRangeLoad;

        long duration { get; }
        bool isEventActive();
        bool isEventsAvailable();
        bool isClaimAvalible();
        long getTimeLeft();

        void rentHero(string heroId, int price);
        void hireHero(int battle_count, string heroId, float price, string holder, string marketId );
        void changePrice(string hero_id, int price);
        void requestPriceRange(string hero_id);
        void getMarketShortKeys(MarketFilter filter);
        void claimReward();

        List<MarketItemGO> getAvailableMarkets();
        List<MarketHeroGO> getMercListOnMarket();
        int currentRentCount { get; }
        int currentHiringCount { get; }
        int maxRentCount { get; }
        int maxHiringCount { get; }
        /// <summary>
        /// minMercWeight is int?, so having no minimum is distinct from a minimum of zero.
        /// </summary>
        int? minMercWeight { get; }

        void getMarketHeroesInfo();
        List<HireHeroGO> getHireHeroes();
        List<MercEndHeroGO> getMercEndHeroes();
        List<PlayerHero> getAvailablePrepareMercsHero();

    }
}
