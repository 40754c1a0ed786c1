/*
 * Drives the league window: the constructor opens it at once, subscribes to window and model
 * events, and starts a refresh. Each refresh first shows a pending season-end reward window; if
 * there is none, it requests division info right away. The reply fills the ladder with promote,
 * stay and demote headers and schedules another refresh for when the earliest attack cooldown
 * ends. Division and log updates each set a flag, a refresh runs only once both are set, and a
 * reshuffle clears both.
 */
using System.Collections.Generic;
using Data.GameObjects.Clan;
using Data.GameObjects.League;
using Game;
using Game.Auxiliary;
using GameGUI.Notification;
using GameGUI.Windows.Clan;
using Server;
using UnityEngine;

namespace GameGUI.Windows.League
{
	public class LeaguePresenter
	{
		readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();
		readonly LazyInjection<IGUINotificationAggregator> _notificationAggregator = new LazyInjection<IGUINotificationAggregator>();
		readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
		readonly IGUIManager _guiManager;
		readonly ILeagueModel _leagueModel;
		readonly IClanLogModel _logModel;
		LeagueWindow _leagueWindow;
		SeasonEndWindow _seasonEndWindow;
		/// <summary>
		/// Both flags start true in showLeague and are cleared when a reshuffle starts. A refresh
		/// then waits until both the division update and the log update have come in again.
		/// </summary>
		bool _divisionUpdate;
		bool _logUpdate;
		List<GOClanMeta> _clanList = new List<GOClanMeta>();
		/// <summary>
		/// True only for the first ladder fill; passed on to initStartLeague.
		/// </summary>
		bool _isInitUpdate = true;
		private ISchedulerTask _updateTask;


		public LeaguePresenter(IGUIManager guiManager, ILeagueModel leagueModel, IClanLogModel logModel)
		{
			_guiManager = guiManager;
			_leagueModel = leagueModel;
			_logModel = logModel;
			showLeague();
		}
		private void showLeague()
		{
			_divisionUpdate = true;
			_logUpdate = true;
			_leagueWindow = _guiManager.loadWindow<LeagueWindow>();
			_leagueWindow.show();
			_leagueWindow.onClanWarClick += clanWarStart;
			_leagueWindow.onClosing += shutdown;
			_leagueWindow.onShow += checkClanAndQuit;

			_leagueModel.onDivisionUpdate += updateLeagueInfo;
			_logModel.onClanLogUpdate += updateLogInfo;
			_leagueWindow.onReshuffleStart += clearParamsUpdate;

			_leagueWindow.loadingActive = true;
			seasonEnd();
		}

		/// <summary>
		/// Runs when the window closes. It detaches the model handlers, including a pending
		/// one-shot updateClanList, and stops the cooldown refresh.
		/// </summary>
		private void shutdown(IGUIView a)
		{
			_leagueWindow.onClanWarClick -= clanWarStart;
			_leagueModel.onDivisionUpdate -= updateLeagueInfo;
			_leagueModel.onClanInfoLeagueReceived -= updateClanList;
			_logModel.onClanLogUpdate -= updateLogInfo;
			stopUpdateTask();
		}
		private void stopUpdateTask()
		{
			if (_updateTask != null)
			{
				_scheduler.instance.remove(_updateTask);
			}
		}
		private void scheduleUpdateTask(List<GOClanMeta> clans)
		{
			stopUpdateTask();

			if (clans == null)
				return;

			// Finds the earliest cooldown end among clans in available_in_cooldown; if there is
			// none, nothing is scheduled. Example: ends at 1000 and 1200 with server time 940 give
			// a 60 s delay, scheduled as 60000 ms. An end time already past gets the 1 s minimum.
			long minCooldown = long.MaxValue;
			for (int j = 0; j < clans.Count; j++)
			{
				var clanData = clans[j];
				if (clanData.clanWarState == ClanWarState.available_in_cooldown)
				{
					minCooldown = System.Math.Min(clanData.curentCooldown, minCooldown);
				}
			}

			if (minCooldown < long.MaxValue)
			{
				long timer = System.Math.Max(minCooldown - _serverTime.instance.nowTimestamp, 1L);
				_updateTask = _scheduler.instance.schedule((int)timer * 1000, _ => updateLeagueInfo(), null);
			}
		}

		private void updateLeagueInfo()
		{
			// The cooldown timer, closing the war start window and the model's division event all
			// arrive here. The refresh still waits until the log flag is also set.
			_divisionUpdate = true;

			if (_divisionUpdate && _logUpdate)
				seasonEnd();
		}

		private void updateLogInfo()
		{
			_logUpdate = true;

			if (_divisionUpdate && _logUpdate)
				seasonEnd();

		}
		private void clearParamsUpdate()
		{
			_divisionUpdate = false;
			_logUpdate = false;

		}
		private void seasonEnd()
		{
			// If a season-end reward window is shown, the division request waits until that window
			// closes; otherwise it is made now.
			var info = checkWinMsgWindow(updDivisionInfo);
			if (!info)
				updDivisionInfo();
		}
		void updDivisionInfo()
		{
			_tmpCheckMsgWindow();
			// Removing before adding keeps a single subscription. updateClanList detaches itself
			// on the first reply, so each request fills the ladder once.
			_leagueModel.onClanInfoLeagueReceived -= updateClanList;
			_leagueModel.onClanInfoLeagueReceived += updateClanList;
			_leagueModel.getDivisionInfo();
		}
		private void updateClanList(List<GOClanMeta> clans)
		{
			_leagueWindow.clearLadderDataSource();
			_leagueModel.onClanInfoLeagueReceived -= updateClanList;

			_leagueWindow.loadingActive = false;

			_clanList.Clear();
			_clanList.AddRange(clans);

			int startLeagueId = _leagueModel.changeLeague;
			// With changeLeague at zero the window starts on the clan's own league, otherwise on
			// lastLeague. FindIndex gives -1 if that league is not in leagueOrder.
			int index = _leagueModel.leagueOrder.FindIndex(league => league.id == (startLeagueId == 0 ?
																	   _leagueModel.myLeague : _leagueModel.lastLeague));
			_leagueWindow.initStartLeague(index, startLeagueId, _leagueModel.leagueOrder.ToArray(), _isInitUpdate);
			_leagueWindow.setTimer(_leagueModel.seasonEnd);

			_isInitUpdate = false;
			int offset = 0;

			// Each inserted header shifts the later indexes, which offset accounts for. Example:
			// promotion 3, clanCount 10, demotion 2 and league size 10 put promote at 0, stay at
			// 3+1=4 and demote at 8+2=10.
			if (_leagueModel.promotion > 0)
			{
				string str = string.Empty;
				// When the clan's league is the default league, the top header uses the preseason
				// text instead of promote.
				str = _leagueModel.myLeague == ClanGOHelper.playerClanData.league.@default ? "clans/league/list/preseason" : "clans/league/list/promote";

				_clanList.Insert(0, new GOClanMeta() { separatorStr = str });
				offset++;
			}

			if (_leagueModel.clanCount - _leagueModel.promotion > 0)
			{
				int position = _leagueModel.promotion + offset;
				_clanList.Insert(position, new GOClanMeta() { separatorStr = "clans/league/list/stay" });
				offset++;
			}

			if (_leagueModel.demotion > 0)
			{
				int index_demote = ClanGOHelper.playerClanData.league.size - _leagueModel.demotion;
				if (_leagueModel.clanCount - index_demote > 0)
				{
					_clanList.Insert(index_demote + offset, new GOClanMeta() { separatorStr = "clans/league/list/demote" });
				}
			}
			_leagueWindow.setLadderDataSource(_clanList);
			scheduleUpdateTask(_clanList);
		}
		private void clanWarStart(GOClanMeta clanData)
		{
			ClanWarStartWindow window = _guiManager.loadWindow<ClanWarStartWindow>();
			// On confirm, warInitError is subscribed exactly once, and the war is started against
			// the clicked clan with the chosen time.
			window.onClanWarStart += (int time) =>
			{
				_leagueModel.onWarInitError -= warInitError;
				_leagueModel.onWarInitError += warInitError;
				_leagueModel.clanWarInit(clanData.clanInfo.id, time);
			};

			var targetClan = _clanList.Find(clan => clan.clanInfo != null && clan.clanInfo.id == clanData.clanInfo.id);
			// Closing the start window triggers a division refresh.
			window.onClosing += (IGUIDialog _) => updateLeagueInfo();
			bool targetWarEndcooldown = false;
			var playerInfo = _clanList.Find(clan => clan.clanInfo != null && clan.clanInfo.id == _playerState.instance.state.clan.id);
			// The flag is true when the player's own clan entry has a war_born cooldown that
			// expires after the current server time.
			if (playerInfo != null && playerInfo.cooldowns.ContainsKey("war_born"))
			{
				long expired_at = playerInfo.cooldowns.ContainsKey("war_born") ? playerInfo.cooldowns["war_born"].expired_at : 0;
				targetWarEndcooldown = expired_at > 0 && Common.Utils.unixTimeStampToDateTime(expired_at) > TheGame.ioc.getClass<Server.IServerTime>(false).now;
			}
			// The target's stash and score fall back to 0 when the clicked clan is not in the
			// current list.
			window.init(ClanGOHelper.playerClanData.war, _playerState.instance.state.clan.stash.value,
			 targetClan != null ? targetClan.clanInfo.stash : 0, _playerState.instance.state.clan.info.score, targetClan != null ? targetClan.clanInfo.score : 0, targetWarEndcooldown);
			window.show();
		}
		private void warInitError()
		{
			MessageBoxWindow.showError(ClanGOHelper.isClanInWar ? "dialog/message/description/your_clan_under_attack" : "dialog/message/description/target_in_war");
		}
		/// <summary>
		/// Each time the window shows, it closes itself if the player has left the clan; otherwise
		/// the season warnings are checked.
		/// </summary>
		private void checkClanAndQuit(GUIDialog dialog)
		{
			if (ClanGOHelper.isPlayerInClan == false && _leagueWindow != null)
				_leagueWindow.close(true);
			else if (_leagueWindow != null)
				_tmpCheckMsgWindow();
		}
		private void _tmpCheckMsgWindow()
		{
			if (ClanGOHelper.playerClanData == null || ClanGOHelper.playerClanData.league == null || ClanGOHelper.playerClanData.league.message == null)
				return;

			ClanSettings.LeagueMessage msg = ClanGOHelper.playerClanData.league.message;

			// The stop warning takes priority: once its date has passed, the start warning is not
			// checked.
			if (_tmpCheckMsgWindow(msg.stop, ref _tmpMsgWindowWasShowed_stop, "clans/league/season_warning_2"))
				return;

			_tmpCheckMsgWindow(msg.start, ref _tmpMsgWindowWasShowed_start, "clans/league/season_warning_1");
		}

		/// <summary>
		/// These flags are static, so each warning is shown at most once per process, across all
		/// presenter instances.
		/// </summary>
		static bool _tmpMsgWindowWasShowed_start;
		static bool _tmpMsgWindowWasShowed_stop;

		/// <summary>
		/// Returns true once dateStr parses and its time has passed by the server clock, whether or
		/// not the dialog is shown this time. An unparseable or future date returns false.
		/// </summary>
		bool _tmpCheckMsgWindow(string dateStr, ref bool check, string descriptionLocale)
		{
			System.DateTime d;

			if (!System.DateTime.TryParse(dateStr, out d))
				return false;

			if (_serverTime.instance.nowTimestamp <= Common.Utils.dateTimeToUnixTimeStamp(d))
				return false;

			if (!check)
			{
				check = true;
				var p = new MessageBoxWindow.Params();
				p.descriptionLocale = descriptionLocale;
				p.titleLocale = "dialog/message/title/attention";
				SimpleWarningWindow.show(p, null);
			}

			return true;
		}
		private bool checkWinMsgWindow(System.Action onClose)
		{
			var stashData = _leagueModel.getLastLeagueStash();

			// A positive Key means an unseen season-end reward. It is marked seen and its
			// notifications are removed. The window then shows Key, with clan points taken from
			// Value, and closing it runs onClose.
			if (stashData.Key > 0)
			{
				_leagueModel.seenLastLeagueStash();
				_notificationAggregator.instance.removeNotifications(GameGUI.Notification.NotificationType.ClanLeagueEndSeason);

				_seasonEndWindow = _guiManager.loadWindow<SeasonEndWindow>();
				_seasonEndWindow.show();
				_seasonEndWindow.init(stashData.Key, new RecompenseHelper() { clan_points = stashData.Value });
				_seasonEndWindow.onClosing += result => onClose();
				return true;
			}
			return false;
		}
	}
}
