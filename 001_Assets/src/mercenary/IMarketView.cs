/*
 * Declares a single market dialog. sortHeroes is read and written, while defaultSort and weight
 * are set-only. Heroes load through initHeroList or updHeroList, and the view raises OnRefresh
 * with a MarketFilter and OnHire with a HireData.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;

namespace GameGUI.Windows.Mercenary
{
    public interface IMarketView : IGUIDialog, IGUIView
    {
        MarketSort sortHeroes { get; set; }
        MarketSort defaultSort { set; }
        int weight { set; }

        event Action<MarketFilter> OnRefresh;
        /// <summary>
        /// HireData is a struct, so each handler receives its own copy.
        /// </summary>
        event Action<HireData> OnHire;

        void initHeroList(List<MarketHeroGO> heroes);
        void updHeroList(List<MarketHeroGO> heroes);
        void setCurrentMarket(string marketId, bool isActive);
        void setRentNum(int cur, int max);
        void setHireNum(int cur, int max);
    }
}
