/*
 * Runs the clan ladder window, with a clan search tab and a player search tab. Each result page is
 * requested from the clan or player search model, and a one-shot handler is subscribed per
 * request. Pages are up to 50 items. A full page allows the next one to be fetched when the list
 * asks for more, and a new first-page request made while a search is running is queued through
 * _searchAgain. The chosen country and "available" option are saved locally and reloaded as the
 * default search. When the window closes, shutdown removes the event and model subscriptions.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game.Auxiliary;
using UnityEngine;
using Core;
using Game;

namespace GameGUI.Windows.Clan.Ladder
{
    /// <summary>
    /// Filter values for both search tabs. The nullable fields are sent as 0 when unset, and
    /// country "ALL" is sent as an empty string.
    /// </summary>
    public class SearchParameters
    {
        public string name;
        public string country;
        public int? members_from;
        public int? points_from;
        public int available;
        public int? power_from;
        public int? raiting_from;
        public int without_clan_only;
    }
	
    public class ClanListPresenter
    {
        /// <summary>
        /// Stored locally so the next ladder opens with the last country and "available" choice.
        /// The "available" choice is kept as the string "1" or "0".
        /// </summary>
        public class LastLadderRegion
        {
            public string region;
            public string lastClanAvailable;
        }

        public enum Tabs
        {
            Clans,
            Players
        }

        private const string LastLadderRegionFileName = "last_ladder_region";
        /// <summary>
        /// Page size. A response with exactly this many items is taken to mean more pages may
        /// exist.
        /// </summary>
        private const int MaxElementsCount = 50;

        private readonly IClanModel _clanModel;
        private readonly IPlayersSearchModel _playerSearchModel;
        private readonly IGUIManager _guiManager;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IGameModel _gameModel;

        private SearchDataSource<GOClanMeta> _searchClansDataSource;
        private SearchDataSource<GOUserInfoWrapper> _searchPlayersDataSource;
        private List<GOClanMeta> _clanList;
        private List<GOUserInfoWrapper> _playersList;

        private ClanListWindow _listWindow;
        private ClanSearchWindow _searchWindow;

        private SearchParameters _currentSearch;
        private bool _isShowWindow;
        private bool _searchInProgress;
        private bool _prevBoardNotComplete;
        private bool _searchAgain;
        private int _currentSearchPage = 1;

        /// <summary>
        /// The default search is loaded before showClanLadder, because the ladder window reads
        /// _currentSearch once results arrive.
        /// </summary>
        public ClanListPresenter(IClanModel clanModel, IGUIManager guiManager, IEventDispatcher eventDispatcher, IGameModel gameModel, IPlayersSearchModel playerSearchModel)
        {
            _clanModel = clanModel;
            _guiManager = guiManager;
            _eventDispatcher = eventDispatcher;
            _gameModel = gameModel;
            _playerSearchModel = playerSearchModel;
            _currentSearch = getDefaultSearch();
            showClanLadder();
        }

        public void shutdown(IGUIView a)
        {
            _eventDispatcher.removeEventListener("person_status_chan_change", playerStatusUpdated);
            _clanModel.onClanInvitesUpdate -= onClanInvitesUpdate;
            _clanModel.onClanDestroed -= onClanDestroed;
            modelsDesubscribe();
        }

        /// <summary>
        /// Resets paging state and subscribes to player status, invites and clan destruction. It
        /// then loads the window, wires its events and gives each tab a fresh data source. This
        /// method is called again from onClanDestroed to rebuild the ladder.
        /// </summary>
        private void showClanLadder()
        {
            _isShowWindow = false;
            _searchInProgress = false;
            _currentSearchPage = 1;
            _prevBoardNotComplete = false;
            _eventDispatcher.addEventListener("person_status_chan_change", playerStatusUpdated);
            _clanModel.onClanInvitesUpdate += onClanInvitesUpdate;
            _clanModel.onClanDestroed += onClanDestroed;
            _listWindow = _guiManager.loadWindow<ClanListWindow>();
            _listWindow.setEmptyLabel(false);
            _listWindow.onClosing += shutdown;
            _listWindow.onExtendedSearch += showSearch;
            _listWindow.onShow += ladderWindowShowed;
            _listWindow.onHide += _ => { _isShowWindow = false; };
            _listWindow.onNameSearchChanged += updateNameSearch;
            _listWindow.onTabChangedEvent += onTabChangedEvent;

            _searchClansDataSource = new SearchDataSource<GOClanMeta>();
            _listWindow.clanView.onClanJoin += jointToClan;
            _listWindow.clanView.onClanShowInfo += showClan;
            _listWindow.clanView.onGetNextElements += getNextBoard;
            _listWindow.clanView.setDataSource(_searchClansDataSource);

            _searchPlayersDataSource = new SearchDataSource<GOUserInfoWrapper>();
            _listWindow.playersView.onInvitePlayerClick += invitePlayer;
            _listWindow.playersView.onGetNextElements += getNextBoard;
            _listWindow.playersView.setDataSource(_searchPlayersDataSource);

            _listWindow.show();
        }

        /// <summary>
        /// The country list gets "ALL" put in front. getBoard maps "ALL" to an empty country when
        /// searching clans.
        /// </summary>
        private void showSearch(Tabs tab)
        {
            _searchWindow = _guiManager.loadWindow<ClanSearchWindow>();
            var countries = new List<string>(_clanModel.clanCountries);
            _searchWindow.init(tab);
            countries.Insert(0,"ALL");
            _searchWindow.setFlags(countries);
            _searchWindow.setDefaultValue(_currentSearch);
            _searchWindow.show();
            _searchWindow.onSearchParametersChange += applySearch;
        }
        
        private void ladderWindowShowed(GUIDialog dialog)
        {
            _isShowWindow = true;
        }

        /// <summary>
        /// Called by the views when they need more items. It fetches only if the last page was
        /// full.
        /// </summary>
        private void getNextBoard()
        {
            if (_prevBoardNotComplete)
            {
                getBoard();
            }
        }
        
        private void getBoard()
        {
            getBoard(_currentSearchPage);
        }
        
        /// <summary>
        /// Only one request runs at a time. If a first-page request arrives during a search, it
        /// sets _searchAgain so receiveList throws away the result in flight and starts again from
        /// page 1. Later-page requests made during a search are simply dropped.
        /// </summary>
        private void getBoard(int nextPageId)
        {
            if (_searchInProgress)
            {
                if (nextPageId == 1) _searchAgain = true;
                return;
            }

            _searchInProgress = true;

            // A first-page request empties the current tab's data source and shows the loader, so
            // results are not added to an older list.
            if (nextPageId == 1)
            {
                _listWindow.loadingActive = true;
                if(_listWindow.currentTab == Tabs.Clans)
                    _searchClansDataSource.UpdateLadder(new List<GOClanMeta>(), false);
                else
                    _searchPlayersDataSource.UpdateLadder(new List<GOUserInfoWrapper>(), false);
            }

            // Any pending one-shot handler is removed before subscribing again, so a single
            // response does not reach a handler twice.
            modelsDesubscribe();
            if(_listWindow.currentTab == Tabs.Clans)
            {
                _clanModel.onClanLadderReceived += clanLadderReceived;
                _clanModel.clansSearch(_currentSearch.points_from ?? 0,_currentSearch.members_from ?? 0,_currentSearch.country == "ALL" ? string.Empty : _currentSearch.country, nextPageId, _currentSearch.name, _currentSearch.available);
                _listWindow.changeSelectedFlag(_currentSearch.country);
            }
            else
            {
                _playerSearchModel.onSearchComplete += playerSearchComplete;
                _playerSearchModel.search(_currentSearch.raiting_from ?? 0, _currentSearch.power_from ?? 0, nextPageId, _currentSearch.name, _currentSearch.without_clan_only);
            }
        }
        
        /// <summary>
        /// The handler removes itself at once, so it handles only one response. If the window is
        /// already gone, the result is ignored.
        /// </summary>
        private void playerSearchComplete(List<GOUserInfoWrapper> itemList)
        {
            _playerSearchModel.onSearchComplete -= playerSearchComplete;
            if (_listWindow == null || _listWindow.gameObject == null)
            {
                return;
            }

            _playersList = itemList;
            receiveList();
        }
        
        private void clanLadderReceived(List<GOClanMeta> clanList)
        {
            _clanModel.onClanLadderReceived -= clanLadderReceived;
            if (_listWindow == null || _listWindow.gameObject == null)
            {
                return;
            }

            _clanList = clanList;
            receiveList();
        }

        /// <summary>
        /// Called after either search returns. The page counter moves on before updateLadder runs,
        /// so the "more pages" flag and the next page number reflect this response. Example: a
        /// response with 50 items lets getNextBoard request the next page, while one with 37 ends
        /// paging.
        /// </summary>
        private void receiveList()
        {
            if (_searchAgain)
            {
                _searchAgain = false;
                _searchInProgress = false;
                _currentSearchPage = 1;
                getBoard(_currentSearchPage);
                return;
            }

            _currentSearchPage++;
            updateLadder();
            var count = _listWindow.currentTab == Tabs.Clans ? _clanList.Count : _playersList.Count;
            _prevBoardNotComplete = (count == MaxElementsCount);
            _searchInProgress = false;
        }

        private void loadBoard(object parameter)
        {
            _currentSearchPage = 1;
            getBoard(_currentSearchPage);
        }
        
        /// <summary>
        /// The append flag is _currentSearchPage &gt; 1, and it is checked after receiveList has
        /// already increased the counter. It is therefore true for every response, including the
        /// first page, which relies on getBoard having emptied the source beforehand.
        /// </summary>
        private void updateLadder()
        {
            if(_listWindow.currentTab == Tabs.Clans)
                _searchClansDataSource.UpdateLadder(_clanList, _currentSearchPage > 1);
            else
                _searchPlayersDataSource.UpdateLadder(_playersList, _currentSearchPage > 1);
            
            if (_currentSearch != null && _currentSearch.country != null)
            {
                _listWindow.changeSelectedFlag(_currentSearch.country);
            }
            _listWindow.loadingActive = false;
            // The empty label depends on the data source's total count, not on the size of the
            // last page.
            _listWindow.setEmptyLabel((_listWindow.currentTab == Tabs.Clans ? _searchClansDataSource.Count : _searchPlayersDataSource.Count) == 0);
            _listWindow.setSearchClanName(_currentSearch.name);
        }

        /// <summary>
        /// If the player ends up in a clan while the ladder is on screen, the ladder closes and the
        /// player's own clan view opens.
        /// </summary>
        private void playerStatusUpdated(object parameter)
        {
            if (_isShowWindow)
            {
                if (ClanGOHelper.isPlayerInClan)
                {
                    _listWindow.close();
                    ClanPresenter clanPresenter = IoCHelper.instantiate<ClanPresenter>();
                    clanPresenter.showClan();
                }
            }
        }

        /// <summary>
        /// The country and "available" option are saved only when a country is set. The new filters
        /// then replace the current ones and the search restarts from page 1.
        /// </summary>
        private void applySearch(SearchParameters searchParameters)
        {
            if (!string.IsNullOrEmpty(searchParameters.country))
            {
                _gameModel.localSave(new LastLadderRegion {region = searchParameters.country, lastClanAvailable = searchParameters.available.ToString() }, LastLadderRegionFileName);
            }
            _currentSearch = searchParameters;
            _searchWindow.close();
            _currentSearchPage = 1;
            _prevBoardNotComplete = false;
            getBoard(_currentSearchPage);
        }
        
        private void jointToClan(string id)
        {
            _clanModel.clanJoin(id);
        }
        
        private void showClan(string id)
        {
            var clanPresenter = IoCHelper.instantiate<ClanPresenter>();
            clanPresenter.showClanLobby(id);
        }
        
        private void invitePlayer(string id)
        {
            _clanModel.inviteUser(id);
        }

        /// <summary>
        /// Searching by name restarts from page 1, because getBoard uses the counter that has just
        /// been reset.
        /// </summary>
        private void updateNameSearch(string nameSearch)
        {
            _currentSearchPage = 1;
            _currentSearch.name = nameSearch;
            getBoard();
        }

        /// <summary>
        /// Switching tabs clears the name filter and every paging flag. It also drops pending
        /// handlers, so a late answer for the old tab is not shown in the new one, and then loads
        /// page 1 for the new tab.
        /// </summary>
        private void onTabChangedEvent(Tabs tab)
        {
            if (_currentSearch != null)
            {
                _currentSearch.name = null;
                _listWindow.setSearchClanName(_currentSearch.name);
            }
            _prevBoardNotComplete = false;
            _searchInProgress = false;
            _searchAgain = false;
            modelsDesubscribe();
            _listWindow.setTab(tab);
            loadBoard(null);
        }

        /// <summary>
        /// The players view is refreshed after invites change, but only when the Players tab has
        /// results and no search is running.
        /// </summary>
        private void onClanInvitesUpdate()
        {
            if(_listWindow.currentTab == Tabs.Players && _playersList != null && _searchPlayersDataSource != null && !_searchInProgress)
            {
                _listWindow.playersView.updateCurrentItems();
            }
        }
        
        /// <summary>
        /// Only applies while the Clans tab is shown. The window is closed and the whole ladder is
        /// rebuilt through showClanLadder.
        /// </summary>
        private void onClanDestroed()
        {
            if (_listWindow != null && _listWindow.currentTab == Tabs.Clans)
            {
                _listWindow.close(true, false);
                showClanLadder();
            }
        }

        private void modelsDesubscribe()
        {
            _clanModel.onClanLadderReceived -= clanLadderReceived;
            _playerSearchModel.onSearchComplete -= playerSearchComplete;
        }

        /// <summary>
        /// Falls back to country "ALL" and available 0 when nothing is saved or a field is empty. A
        /// saved available value of "1" gives 1, and any other string gives 0.
        /// </summary>
        private SearchParameters getDefaultSearch()
        {
            var lastRegion = _gameModel.localLoad<LastLadderRegion>(LastLadderRegionFileName);
            var region = "ALL";
            var lastClanAvailable = "0";
            if (lastRegion != null && !string.IsNullOrEmpty(lastRegion.region))
            {
                region = lastRegion.region;
            }
            if (lastRegion != null && !string.IsNullOrEmpty(lastRegion.lastClanAvailable))
            {
                lastClanAvailable = lastRegion.lastClanAvailable;
            }
            return new SearchParameters
            {
                country = region,
                available = lastClanAvailable == "1" ? 1 : 0
            };
        }
    }
}
