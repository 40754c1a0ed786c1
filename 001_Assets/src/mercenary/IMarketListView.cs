/*
 * Declares the market list dialog. The caller sets a timer in seconds as a double, the market list
 * and rent and hire counts. The view reports clicks as a MarketType, a string and a MarketStatus.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;

namespace GameGUI.Windows.Mercenary
{
    public interface IMarketListView : IGUIDialog, IGUIView
    {
        void setTimer(double secondsToStop);
        void initMarkets(List<MarketItemGO> markets);
        void setRentNum(int cur, int max);
        void setHireNum(int cur, int max);

        event Action<MarketType, string, MarketStatus> onMarketClick;
    }
}
