/*
 * Drives the clan ladder window: it loads clans page by page from the clan model, feeds them to a
 * ClanDataSource and handles window events for joining, viewing, filtering and name search.
 * getClanBoard sends one search at a time. The reply arrives in clanLadderReceived, which advances
 * the page counter and records whether more pages may follow. A restart at page 1 requested while
 * a search is running is remembered, then replayed when the reply arrives, and that reply is
 * discarded. The last chosen country is saved locally and reused as the default filter.
 */
using System.Collections.Generic;
using Core;
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan.Ladder;
using UnityEngine;

namespace GameGUI.Windows.Clan
{
	public class ClanLadderPresenter
	{
		public class LastLadderRegion
		{
			public string region;
		}

		private const string LogTag = "ClanLadderPresenter";
		private const string LastLadderRegionFileName = "last_ladder_region";
		/// <summary>
		/// Page size of a search reply; a reply of this length means another page may exist.
		/// </summary>
		private const int MaxClanCount = 50;

		readonly LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();

		readonly ILog _log;
		readonly IClanModel _clanModel;
		readonly IGUIManager _guiManager;
		readonly IGameEffects _gameEffects;
		readonly Core.IEventDispatcher _eventDispatcher;
		readonly Game.IGameModel _gameModel;

		ClanDataSource _ladderDataSource;
		List<GOClanMeta> _clanList;

		ClanLadderWindow _ladderWindow;
		ClanSearchWindow _searchWindow;

		ClanSearchParameters _currentSearch;
		/// <summary>
		/// Page number the next request asks for; reset to 1 for a fresh search and incremented
		/// after each accepted reply.
		/// </summary>
		int _currentSearchId = 1;

		string _showingClanId;

		bool _waitingForClanData;
		bool _isShowWindow;
		bool _searchInProgress;
		bool _prevClanBoardNotComplete;
		/// <summary>
		/// Set when page 1 is requested during a running search, so the reply is dropped and page 1
		/// is fetched again.
		/// </summary>
		bool _searchRestartPending;

		public ClanLadderPresenter(ILog log, IClanModel clanModel,IGUIManager guiManager, IGameEffects gameEffects,
			Core.IEventDispatcher eventDispatcher, Game.IGameModel gameModel)
		{
			_log = log;
			_clanModel = clanModel;
			_guiManager = guiManager;
			_gameEffects = gameEffects;
			_eventDispatcher = eventDispatcher;
			_gameModel = gameModel;

			// The default search has to exist before the first getClanBoard, which reads its
			// fields.
			_currentSearch = getDefaultSearch();
			showClanLadder();
			getClanBoard(_currentSearchId);
		}

		public void shutdown()
		{
			_eventDispatcher.removeEventListener("person_status_chan_change", playerStatusUpdated);
		}

		#region ShowingClanBoard

		void showClanLadder()
		{
			_ladderDataSource = new ClanDataSource();
			_ladderWindow = _guiManager.getWindow<ClanLadderWindow>();

			_eventDispatcher.addEventListener("person_status_chan_change", playerStatusUpdated);

			_ladderWindow.onClanJoin 	+= jointToClan;
			_ladderWindow.onClanShowInfo 	+= showClan;
			_ladderWindow.onClosing 	+= shutdown;
			_ladderWindow.onExtendedSearch += showSearch;
			_ladderWindow.onShow += ladderWindowShowed;
			_ladderWindow.onHide += (dialog) => {_isShowWindow = false;};
			_ladderWindow.onNameSearchChanged += updateNameSearch;
			_ladderWindow.onGetNextClans += getNextClanBoard;
			_ladderWindow.setEmptyLabel (false);

			_ladderWindow.setLadderDataSource(_ladderDataSource);
			_ladderWindow.show();
		}

		void showSearch()
		{
			_searchWindow = _guiManager.getWindow<ClanSearchWindow>();

			var countriesList = new List<string>(_clanModel.clanCountries);
			// ALL is the first flag choice; getClanBoard sends it as an empty country.
			countriesList.Insert(0, "ALL");

			_searchWindow.setFlags(countriesList);

			_searchWindow.setDefaultValue(_currentSearch);
			_searchWindow.show();

			_searchWindow.onSearchParametersChange += applySearch;
		}

		void ladderWindowShowed(GUIDialog dialog)
		{
			_waitingForClanData = false;
			// _isShowWindow gates playerStatusUpdated, so the ladder is swapped for the clan
			// screen only while it is visible.
			_isShowWindow = true;
		}

		void getNextClanBoard()
		{
			if (_prevClanBoardNotComplete)
			{
				getClanBoard();
			}
		}

		void getClanBoard()
		{
			getClanBoard(_currentSearchId);
		}

		void getClanBoard(int nextPageId)
		{
			if(_searchInProgress)
			{
				// Only a restart at page 1 is queued; a next-page request made during a search is
				// dropped.
				if (nextPageId == 1) _searchRestartPending = true;
				return;
			}

			_searchInProgress = true;

			if (nextPageId == 1)
			{
				// A fresh search empties the list at once and shows the loading state until the
				// reply arrives.
				_ladderWindow.loadingActive = true;
				_ladderDataSource.UpdateLadder (new List<GOClanMeta> (), false);
				_ladderDataSource.Update ();
			}

			// Removing before adding keeps at most one subscription even when requests repeat.
			_clanModel.onClanLadderReceived -= clanLadderReceived;
			_clanModel.onClanLadderReceived += clanLadderReceived;
			_clanModel.clansSearch(
				_currentSearch.points_from.HasValue ? _currentSearch.points_from.Value : 0,
				_currentSearch.members_from.HasValue ? _currentSearch.members_from.Value : 0,
				_currentSearch.country == "ALL" ? string.Empty : _currentSearch.country,
				nextPageId, _currentSearch.name);

		}

		void clanLadderReceived(List<GOClanMeta> clanList)
		{
			_clanModel.onClanLadderReceived -= clanLadderReceived;
			if (_ladderWindow == null || _ladderWindow.gameObject == null) return;

			if (_searchRestartPending)
			{
				_searchRestartPending = false;
				_searchInProgress = false;
				_currentSearchId = 1;
				getClanBoard(_currentSearchId);
				return;
			}

			_currentSearchId++;
			_clanList = clanList;
			// For example, 50 clans set the flag and let getNextClanBoard request the next page;
			// 37 clans clear it.
			_prevClanBoardNotComplete = clanList.Count == MaxClanCount;
			updateClanLadder();

			_searchInProgress = false;
		}

		void loadClanBoard(object obj)
		{
			_currentSearchId = 1;
			getClanBoard(_currentSearchId);
		}

		void updateClanLadder()
		{
			_ladderDataSource.UpdateLadder(_clanList, _prevClanBoardNotComplete);
			_ladderDataSource.Update();
			if (_currentSearch != null && _currentSearch.country != null)
			{
				_ladderWindow.changeSelectedFlag(_currentSearch.country);
			} 
			_ladderWindow.loadingActive = false;
			_ladderWindow.setEmptyLabel(_ladderDataSource.getItemsCount() == 0);
			_ladderWindow.setSearchClanName(_currentSearch.name);
		}

		void playerStatusUpdated(object obj)
		{
			if (_isShowWindow && ClanGOHelper.isPlayerInClan)
			{
				_ladderWindow.close();

				var _presenter = IoCHelper.instantiate<ClanPresenter>();
				_presenter.showClan();
			}
		}

		#endregion



		#region Search

		void applySearch(ClanSearchParameters searchParameters)
		{
			if (!string.IsNullOrEmpty(searchParameters.country))
			{
				// Saved so getDefaultSearch picks this country the next time the presenter is
				// constructed.
				_gameModel.localSave(new LastLadderRegion() {region = searchParameters.country }, LastLadderRegionFileName);
			}
			_currentSearch = searchParameters;
			_searchWindow.close();
			_currentSearchId = 1;
			_prevClanBoardNotComplete = false;
			getClanBoard(_currentSearchId);
		}

		#endregion

		#region Actions

		void jointToClan(int id)
		{
			_clanModel.clanJoin(id.ToString());
		}

		void showClan(int id)
		{
			var _presenter = IoCHelper.instantiate<ClanPresenter>();
			_presenter.showClanLobby(id.ToString());
		}

		void updateNameSearch(string nameSearch)
		{
			_currentSearchId = 1;
			// Resets to page 1, so getClanBoard clears the list before running the filtered
			// search.
			_currentSearch.name = nameSearch;
			getClanBoard();
		}

		ClanSearchParameters getDefaultSearch()
		{
			var currentCountry = _clanModel.getUserCountry();
			var lastLadderRegion = _gameModel.localLoad<LastLadderRegion>(LastLadderRegionFileName);
			if (lastLadderRegion != null && !string.IsNullOrEmpty(lastLadderRegion.region))
			{
				currentCountry = lastLadderRegion.region;
			}
			return new ClanSearchParameters()
			{
				country = currentCountry
			};
		}
		#endregion
	}
}
