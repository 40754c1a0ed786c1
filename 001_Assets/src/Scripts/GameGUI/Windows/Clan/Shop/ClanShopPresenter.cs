/*
 * Opens the clan store and keeps its content and countdown up to date with clan store updates. The
 * constructor subscribes to onClanStoreUpdate and asks StoreHelper to show the clan category with
 * initView as the callback; initView stores the window and sets the timer. Updates that arrive
 * before the window exists are ignored, and the subscription ends when the window closes.
 */
using UnityEngine;
using Game.Store;
using System;
using System.Globalization;

namespace GameGUI.Windows.Clan
{
    public class ClanShopPresenter
    {
        IClanEventsModel _clanEventsModel;
        Game.IPlayerState _playerState;
        Server.IServerTime _serverTime;
        ShopWindow _view;

        public ClanShopPresenter(IClanEventsModel clanEventsModel, Game.IPlayerState playerState, Server.IServerTime serverTime)
        {
            _clanEventsModel = clanEventsModel;
            _playerState = playerState;
            _serverTime = serverTime;

            _clanEventsModel.onClanStoreUpdate += clanStoreUpdate;

            StoreHelper.showStore(ProductCategory.clan, initView);
        }

        void onViewClosed(IGUIView a)
        {
            _clanEventsModel.onClanStoreUpdate -= clanStoreUpdate;
        }

        void initView(ShopWindow view)
        {
            _view = view;
            _view.onClosed += onViewClosed;
            updateClanTimer(_view);
        }

        void clanStoreUpdate()
        {
            if (_view != null)
            {
                StoreHelper.updateStoreContent(_view);
                updateClanTimer(_view);
            }
        }

        void updateClanTimer(ShopWindow view)
        {
            string ended_at = _playerState.state.clan.store.ended_at;
            // ended_at has to match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws.
            DateTime endEvent = DateTime.ParseExact(ended_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Remaining time is the end stamp minus serverOffset minus the current stamp, for
            // example 1000 - 0 - 400 = 600.
            long endTime = Common.Utils.dateTimeToUnixTimeStamp(endEvent) - _serverTime.serverOffset - Common.Utils.dateTimeToUnixTimeStamp(_serverTime.now);
            view.setClanTimer(endTime);
        }
    }
}
