/*
 * Drives the tournament UI and chooses between a preview window and an info window by tournament
 * status. The constructor subscribes to model and hero-collection changes, works out the current
 * tournament and shows the matching window, or an error when there is none. Each change recomputes
 * the wrapper and, if a window is visible, swaps and refreshes the windows. Closing a window calls
 * shutdown, which unsubscribes, stores the player's place in an active tournament and saves
 * places. A scheduled task moves an Available tournament to PreliminaryEnd 300 seconds before it
 * ends.
 */
using System;

using Common;
using Core;
using Data;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Game;
using Game.Battle;
using Game.HeroCollection;
using Game.PvP.Tournaments;

using GameGUI.Notification;

using Server;


namespace GameGUI.Windows.Tournament
{
	public class TournamentPresenter
	{
		private const string LogTag = "TournamentPresenter";

		private readonly ILog _log;
		private readonly IScheduler _scheduler;
		private readonly IServerTime _serverTime;
		private readonly IGUIManager _guiManager;
		private readonly IPlayerState _playerState;
		private readonly IHeroCollectionModel _heroCollectionModel;
		private readonly IGUINotificationAggregator _notificationAggregator;
		private readonly ISimpleLibrary<TournamentTemplate> _tournamentsLibrary;

		private ITournamentPreviewWindow _previewWindow;
		private ITournamentInfoWindow _infoWindow;

		private ITournamentModel _model;

		private TournamentWrapper _wrapper;

		private ISchedulerTask _preliminaryEnd;
		
		
		public TournamentPresenter(ILog _log, IScheduler _scheduler, IServerTime _serverTime, IGUIManager _guiManager, IPlayerState _playerState, IHeroCollectionModel _heroCollectionModel, IGUINotificationAggregator _notificationAggregator, ISimpleLibrary<TournamentTemplate> _tournamentsLibrary, ITournamentModel _model)
		{
			this._log = _log;
			this._scheduler = _scheduler;
			this._serverTime = _serverTime;
			this._guiManager = _guiManager;
			this._playerState = _playerState;
			this._notificationAggregator = _notificationAggregator;
			this._heroCollectionModel = _heroCollectionModel;
			this._tournamentsLibrary = _tournamentsLibrary;

			this._model = _model;
			_model.onTournamentChange += update;
			_heroCollectionModel.onHeroUpdated += updateCollectionWeight;
			// No window exists yet, so this first pass only computes _wrapper, or calls shutdown
			// if nothing viewable is found.
			update();

			if (_wrapper == null)
				MessageBoxWindow.showError("message/tournaments_unavailable");
			else if (_wrapper.status == TournamentStatus.Active)
				loadInfo().show();
			else
				loadPreview().show();
		}

		/// <summary>
		/// Serves as the onClosed handler for both windows; the view argument is ignored.
		/// </summary>
		private void shutdown(IGUIView _)
		{
			_model.onTournamentChange -= update;
			_heroCollectionModel.onHeroUpdated -= updateCollectionWeight;

			_scheduler.remove(_preliminaryEnd);

			_notificationAggregator.removeNotifications(NotificationType.TournamentNew);

			// Storing the current place here lets wrapUsers compute the place change the next time
			// the tournament is opened.
			if (_wrapper != null && _wrapper.status == TournamentStatus.Active)
			{
				var selfUser = _wrapper.data.userById(_playerState.id);
				if (selfUser != null)
					_model.place(_wrapper.id, selfUser.place);
			}

			// Only the active tournament's saved place is kept; null is passed when no tournament
			// is active.
			var active = findTournament(_playerState.state.tournaments, TournamentStatus.Active);
			if (active != null)
				_model.save(new[] { active.id });
			else
				_model.save(null);
		}

		private void update()
		{
			_wrapper = getCurrentTournament(_playerState.state.tournaments);

			// A window counts as shown only if it is both loaded and showing; otherwise update
			// only refreshes _wrapper.
			var windowsIsShowed = (_previewWindow != null && _previewWindow.isLoaded() && _previewWindow.isShowed) ||
			                      (_infoWindow != null && _infoWindow.isLoaded() && _infoWindow.isShowed);

			if (_wrapper != null)
			{
				if (windowsIsShowed)
					updateWindows(null);
			}
			else
			{
				// A Disabled tournament while a window is open is treated as a temporary server
				// state, and the windows are left alone; in every other case everything is torn
				// down.
				if (windowsIsShowed && findTournament(_playerState.state.tournaments, TournamentStatus.Disabled) != null)
					_log.LogError(LogTag, "waiting for server would be ready...");
				else
				{
					_log.LogError(LogTag, "no viewable tournaments found");
					shutdown(null);
				}
			}
		}

		private void updateCollectionWeight(PlayerHero from, PlayerHero to)
		{
			if (_previewWindow.isLoaded())
				_previewWindow.updateCollectionWeight(_heroCollectionModel.collectionWeight);
		}

		/// <summary>
		/// This method is also the onShow handler, where openingWindow is the window being shown,
		/// so that window is not shown a second time.
		/// </summary>
		private void updateWindows(IGUIDialog openingWindow)
		{
			// The two choices are always opposite: Active shows the info window and closes the
			// preview, and any other status does the reverse.
			var windowToShow = _wrapper.status == TournamentStatus.Active ? (IGUIDialog) _infoWindow : _previewWindow;
			var windowToClose = _wrapper.status != TournamentStatus.Active ? (IGUIDialog)_infoWindow : _previewWindow;

			if (windowToClose.isLoaded())
			{
				// shutdown is detached before closing, so swapping windows is not treated as
				// leaving the tournament UI.
				windowToClose.onClosed -= shutdown;
				windowToClose.close(true, false);
			}

			if (!windowToShow.isLoaded())
				windowToShow = _wrapper.status == TournamentStatus.Active ? loadInfo() : loadPreview();

			if (_wrapper.status == TournamentStatus.Active)
				_infoWindow.update(_wrapper);
			else
			{
				_previewWindow.update(_wrapper);
				_previewWindow.updateCollectionWeight(_heroCollectionModel.collectionWeight);
			}

			if (windowToShow != openingWindow && windowToShow != windowToClose)
				windowToShow.show();
		}

		private IGUIDialog loadPreview()
		{
			_previewWindow = _guiManager.loadWindow<TournamentPreviewWindow>();
			_previewWindow.onEnter += _model.enter;
			_previewWindow.onClaim += id =>
				_model.claim(id, recompense => RewardBlender.load().showUI(_previewWindow.claimButtonPosition, recompense));
			_previewWindow.onShow += updateWindows;
			_previewWindow.onClosed += shutdown;

			return _previewWindow;
		}

		private IGUIDialog loadInfo()
		{
			_infoWindow = _guiManager.loadWindow<TournamentInfoWindow>();
			_infoWindow.onAttack += onAttackUser;
			_infoWindow.onShow += updateWindows;
			_infoWindow.onClosed += shutdown;

			return _infoWindow;
		}

		private TournamentWrapper getCurrentTournament(GOTournaments tournaments)
		{
			// Priority order is Finished, then Active, then Available.
			var current = findTournament(tournaments, TournamentStatus.Finished)
			           ?? findTournament(tournaments, TournamentStatus.Active)
			           ?? findTournament(tournaments, TournamentStatus.Available);

			if (current == null || current.data == null || current.template == null)
				return null;

			current.status = tournaments.statused(current.id);

			if (current.status == TournamentStatus.Available)
				setPreliminaryEnd(current, ref _preliminaryEnd);
			else if (current.status == TournamentStatus.Active)
				wrapUsers(current);

			return current;
		}

		private TournamentWrapper findTournament(GOTournaments tournaments, TournamentStatus status)
		{
			if (tournaments == null)
				return null;

			var IDs = tournaments.getAllTournamentIDs();
			for (var i = 0; i < IDs.Count; ++i)
			{
				var id = IDs[i];
				if (tournaments.statused(id) != status)
					continue;

				var data = tournaments.getAllData(id);
				var template = _tournamentsLibrary.itemById(id);
				// Only templates of type "place" count, and the first matching id in list order
				// wins.
				if (template.type != "place")
					continue;

				return new TournamentWrapper(id, data, template);
			}

			return null;
		}
		
		private void onAttackUser(string id)
		{
			// If the tournament is no longer active, the window closes and a message is shown
			// instead of starting a battle.
			if (!_playerState.state.tournaments.tournamentActive(_wrapper.id))
			{
				_infoWindow.close(true, true);
				MessageBoxWindow.showMessage("pvp/tournament/message/over_message");
				return;
			}

			TheGame.ioc.instantiateWithDependencies<GUIPVPMediator>(_wrapper.id, id, _wrapper.data.active.instance_id,
				new BattleFlowParameters {isReplayButtonAvailable = false});
		}

		private void setPreliminaryEnd(TournamentWrapper wrapper, ref ISchedulerTask current)
		{
			// End time minus now minus 300 seconds: end 10000 and now 9000 give 700 s, scheduled
			// as 700000 ms. If that point has passed, the status is set at once and nothing is
			// scheduled.
			var timeLeftSeconds = (int) (wrapper.timeEnd - _serverTime.nowTimestamp - 300);
			if (timeLeftSeconds < 0)
			{
				wrapper.status = TournamentStatus.PreliminaryEnd;
				return;
			}

			// Any previous task is removed, so only one preliminary-end timer is pending.
			if (current != null)
				_scheduler.remove(current);

			current = _scheduler.schedule(timeLeftSeconds * 1000, _ =>
			{
				wrapper.status = TournamentStatus.PreliminaryEnd;
				
				if (_previewWindow.isLoaded())
					_previewWindow.update(wrapper);
			});
		}

		private void wrapUsers(TournamentWrapper wrapper)
		{
			var selfId = _playerState.id;
			var self = wrapper.data.userById(selfId);
			var oldSelfPlace = _model.place(wrapper.id);
			int? placeResult = null;
			// CompareTo gives the sign of the change: a new place of 3 against a saved 5 gives -1
			// (moved up), and an equal place gives 0. The result stays null when no place is saved
			// or the player is not listed.
			if (oldSelfPlace != null && self != null)
				placeResult = self.place.CompareTo(oldSelfPlace.Value);
			wrapper.users = wrapper.data.usersWrapped(selfId, placeResult);
		}
	}
}
