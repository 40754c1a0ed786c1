/*
 * Controls the ladder window for players or clans. openLadder loads the window, starts on the
 * global tab and shows the loading state. Once the window shows, and on each real tab change, it
 * subscribes one model update event that matches the tab and ladder type, then requests that
 * ladder. Results go to the window as the list plus a separate profile entry, set only when the
 * player or their clan is missing from the list and marked with position -1. All four update
 * subscriptions are removed before each request and when the window closes.
 */
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using GameGUI.Windows.Clan;
using System.Collections.Generic;
using System.Linq;

namespace GameGUI.Windows.Ladder
{
    public class LadderPresenter
    {
        private readonly IGUIManager _guiManager;
        private readonly ILadderModel _ladderModel;
        /// <summary>
        /// Resolved lazily through LazyInjection and used only once results arrive.
        /// </summary>
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        private readonly LazyInjection<IUsersLibrary> _userLibrary = new LazyInjection<IUsersLibrary>();

        private ILadderWindow _ladderWindow;

        private LadderType _ladderType;
        private LadderTabs _ladderTab;

        public LadderPresenter(IGUIManager guiManager, ILadderModel ladderModel)
        {
            _guiManager = guiManager;
            _ladderModel = ladderModel;
        }

        private void shutdown(IGUIView a)
        {
            unsubscribe();

            _ladderWindow.onTabChangedEvent -= tabChanged;
        }

        public void openLadder(LadderType ladderType)
        {
            _ladderWindow = _guiManager.loadWindow<LadderWindow>();
            _ladderWindow.LadderType = ladderType;
            _ladderWindow.onTabChangedEvent += tabChanged;
            _ladderWindow.onClosing += shutdown;

            _ladderType = ladderType;
            // Starts on the global tab, matching the tab the window selects in its Start.
            _ladderTab = LadderTabs.global;
            _ladderWindow.onShow += afterShow;

            _ladderWindow.show();

            // Loading stays on until one of the init callbacks turns it off.
            _ladderWindow.changeLoading(true);
        }

        private void afterShow(GUIDialog a)
        {
            setLadderAfterTabChange();
        }

        private void initClanLadder(List<GOClanMeta> data, GOClanMeta playerClan, int delta)
        {
            _ladderWindow.changeLoading(false);

            // The list is passed before the profile is set. This works because the window waits
            // for the end of the frame before reading clanProfile, so it picks up the profile
            // assigned below.
            _ladderWindow.initClanLadder(data);

            var myClanId = _playerState.instance.state.clan.id;

            // A player without a clan gets no profile row, and the isPlayerClan flags are left as
            // they were.
            if (string.IsNullOrEmpty(myClanId))
            {
                _ladderWindow.clanProfile = null;
                return;
            }

            for (int index = 0; index < data.Count; index++)
            {
                data[index].isPlayerClan = data[index].clanInfo.id == myClanId;
            }

            // If the player's clan is outside the returned list, its row is added with the given
            // delta and position -1.
            if (data.All(x => x.clanInfo.id != myClanId))
            {
                playerClan.power_delta = delta;
                playerClan.position = -1;
                _ladderWindow.clanProfile = playerClan;
            }
            else
            {
                _ladderWindow.clanProfile = null;
            }
        }

        private void initPlayerLadder(List<GOUserInfoWrapper> data, GOUserInfoWrapper player, int delta)
        {
            _ladderWindow.changeLoading(false);

            var myId = _playerState.instance.id;

            _ladderWindow.initPlayerLadder(data);

            if (data.All(x => x.id != myId))
            {
                // The delta is applied only on the daily tab, while the clan path applies it on
                // both tabs.
                if (_ladderTab == LadderTabs.daily)
                {
                    player.power_delta = delta;
                }
                player.data.position = -1;
                _ladderWindow.myProfile = player;
            }
            else
            {
                _ladderWindow.myProfile = null;
            }
        }

        private void tabChanged(LadderTabs currentTab)
        {
            // Reselecting the current tab does nothing, which avoids a second request.
            if (currentTab == _ladderTab)
                return;

            unsubscribe();
            _ladderWindow.changeLoading(true);
            _ladderTab = currentTab;

            setLadderAfterTabChange();            
        }

        private void setLadderAfterTabChange()
        {
            // Removing handlers first leaves one handler per request. Without it, the same method
            // could be subscribed twice and run twice for one response.
            unsubscribe();

            if (_ladderTab == LadderTabs.daily)
            {
                if (_ladderType == LadderType.Player)
                {
                    _ladderModel.updateDailyUsersLadder += initPlayerLadder;
                    _ladderModel.userDailyLadder();
                }
                else
                {
                    _ladderModel.updateDailyClansLadder += initClanLadder;
                    _ladderModel.clanDailyLadder();
                }
            }
            else
            {
                setGlobalInfo();
            }
        }
        private void setGlobalInfo()
        {
            if (_ladderType == LadderType.Player)
            {
                _ladderModel.updateGlobalUsersLadder += initPlayerLadder;
                _ladderModel.userGlobalLadder();                
            }
            else
            {
                _ladderModel.updateGlobalClansLadder += initClanLadder;
                _ladderModel.clanGlobalLadder();                
            }
        }

        private void unsubscribe()
        {
            _ladderModel.updateDailyUsersLadder -= initPlayerLadder;
            _ladderModel.updateGlobalUsersLadder -= initPlayerLadder;
            _ladderModel.updateDailyClansLadder -= initClanLadder;
            _ladderModel.updateGlobalClansLadder -= initClanLadder;            
        }
    }
}
