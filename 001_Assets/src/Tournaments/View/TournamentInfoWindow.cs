/*
 * Shows an active tournament: a title, a countdown, the participant list and the player's battle
 * log, with tabs to switch between them. Awake sets the place ordering and the info tooltip. Start
 * builds the tab panel and wires how each list row is bound. The presenter calls update with fresh
 * tournament data, which refreshes the title, the timer, the tooltip's weight range, the users and
 * the battle log. Rows read the current tab and an activity id built from the latest wrapper, and
 * a row's attack button raises onAttack with that user's id.
 */
using System;
using System.Collections.Generic;

using Core;

using Data;
using Data.GameObjects.Tournament;

using Game;
using Game.Auxiliary;
using Game.Requirements;
using Common;

using GameGUI.ListView;

using UnityEngine;
using UnityEngine.UI;

using GUITimerSettings = GameGUI.GUITimerSettings;
using GameGUI.Screens;

namespace GameGUI.Windows.Tournament
{
	public class TournamentInfoWindow : BulkyWindow, ITournamentInfoWindow
	{
		public enum Tab { Players, Rewards, BattleLog }

		private const string LogTag = "TournamentInfoWindow";

		[SerializeField] private Text _title = null;
		[SerializeField] private Button _tournamentTooltip = null;
		[SerializeField] private ItemsListView _users = null;
		[SerializeField] private ItemsListView _battleLog = null;
		[SerializeField] private Text _duration = null;
		[SerializeField] private Button _defendersButton = null;

		private TabPanel<Tab> _tabsPanel;
		private TournamentWrapper _wrapper;
		private UserWrapper _self;
		private Tooltip _tooltip;
		private Tooltip.Settings tooltipSettings;


		private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
		private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		private readonly ItemsListViewEventModel<UserWrapper> _usersModel = new ItemsListViewEventModel<UserWrapper>();
		private readonly ItemsListViewEventModel<TournamentBattleInfo> _battleLogModel = new ItemsListViewEventModel<TournamentBattleInfo>();


		public event Action<string> onAttack;

		protected override void Awake()
		{
			// Rows are kept in ascending place order, e.g. places 3, 1, 2 display as 1, 2, 3.
			_usersModel.sort((user1, user2) => user1.place.CompareTo(user2.place));

			base.Awake();

			tooltipSettings = new Tooltip.Settings(_tournamentTooltip.gameObject, "tournament_info");
			// Existing listeners are cleared so a click runs only this handler.
			_tournamentTooltip.onClick.RemoveAllListeners();
			_tournamentTooltip.onClick.AddListener(() =>
			{
				// The tooltip panel is loaded on the first click and reused afterwards;
				// tooltipSettings is shared, so the weight text set in updateTimer appears in it.
				if (_tooltip == null)
					_tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(_tournamentTooltip.transform);
				_tooltip.show(tooltipSettings);
			});
		}

		protected override void Start()
		{
			base.Start();

			_tabsPanel = TabPanel.createInViewContaner(gameObject)
				.init<Tab>();

			_tabsPanel.onSelected += changeVisibleInfo;
			_tabsPanel.currentTab = Tab.Players;

			// A row receives the current tab each time it is bound, so newly bound rows match the
			// visible info; the attack callback captures that row's user id.
			_users.onSetData += (dataObj, go) =>
			{
				var view = go.GetComponent<TournamentUser>();
				var data = (UserWrapper)dataObj;
				view.update(data, getActivityId());
				view.changeVisibleInfo(_tabsPanel.currentTab);
				view.onAttackButton = () => onAttack(data.userId);
			};

			_battleLog.onSetData += (dataObj, go) =>
			{
				var view = go.GetComponent<TournamentBattle>();
				var data = (TournamentBattleInfo)dataObj;
				// The opponent's wrapper is matched from the current user list by opponent id.
				view.update(data, getActivityId(), _self, _usersModel.getItem(user => user.userId == data.opponentId));
			};

			_users.viewModel = _usersModel;
			_battleLog.viewModel = _battleLogModel;

			_duration.color = GUIConstant.ColorAttention;

			_defendersButton.onClick.AddListener(() => guiManager.instance.openScreen<DefendersScreen>());
		}

		public void update(TournamentWrapper wrapper)
		{
			_wrapper = wrapper;
			// _self stays null if no user is flagged isSelf; battle log rows receive it as the
			// player's own entry.
			_self = wrapper.users.Find(user => user.isSelf);
			_title.text = localization.localized(wrapper.template.title_loc);
			updateTimer(wrapper);
			// When replacing, entries are matched by userId.
			_usersModel.replace(wrapper.users, (item1, item2) => item1.userId == item2.userId);

			// This reads wrapper.data.active without a null check; the presenter only uses this
			// window for Active tournaments.
			updateBattleLog(wrapper.data.active.users);
		}
		
		private void changeVisibleInfo(Tab tab)
		{
			// The battle log and the users list sit in separate containers; Players and Rewards
			// share the users list and differ only in which info each row shows.
			_battleLog.transform.parent.gameObject.SetActive(tab == Tab.BattleLog);
			_users.transform.parent.gameObject.SetActive(tab != Tab.BattleLog);
			
			if (tab != Tab.BattleLog)
				foreach (var userBehaviour in _users.GetComponentsInChildren<TournamentUser>())
					userBehaviour.changeVisibleInfo(tab);
			
			TryReady();
		}
		
		private void updateTimer(TournamentWrapper wrapper)
		{
			// The countdown runs only for Active, Available and PreliminaryEnd. Any other status
			// removes the timer bound to _duration and hides it.
			if (wrapper.status == TournamentStatus.Active ||
			    wrapper.status == TournamentStatus.Available ||
			    wrapper.status == TournamentStatus.PreliminaryEnd)
			{
				_guiTimer.instance.createUpdateTimer(
					GUITimerSettings.fromStop(_duration, wrapper.timeEnd).apply(time =>
						string.Format(TheGame.ioc.getClass<ILocalization>(false).localizedOrKey("dialog/pvp_building/progress"),
							TimeFormatter.formatTimeLong(time))));
				_duration.gameObject.SetActive(true);
			}
			else
			{
				_guiTimer.instance.tryRemoveTimer(_duration);
				_duration.gameObject.SetActive(false);
			}
			
			// The result is a [min, max] pair or null, and a max of 0 means no upper bound: {10,
			// 0} gives "10+", {10, 20} gives "10 - 20", and null gives an empty string.
			var weightRequirements = RequirementsHelper.totalHeroWeight(wrapper.template.requirements);
			string weightString;
			if (weightRequirements == null)
				weightString = string.Empty;
			else if (weightRequirements[1] == 0)
				weightString = $"{weightRequirements[0]}+";
			else
				weightString = $"{weightRequirements[0]} - {weightRequirements[1]}";

			// The next time the tournament tooltip is shown, its text includes this weight range.
			tooltipSettings.injections = new object[] { weightString };
		}

		private void updateBattleLog(Dictionary<string, GOTournamentUser> users)
		{
			// The log comes from the local player's entry, looked up by the player state id rather
			// than through _self.
			if (users.TryGetValue(_playerState.instance.id, out var self))
			{
				_battleLogModel.replace(TournamentBattleLogParser.battle_log_parsed(self.battle_log));
				_battleLogModel.refresh();
			}
			else
			{
				((ItemsListViewModel<TournamentBattleInfo>)_battleLogModel).replace((List<TournamentBattleInfo>)null);
				_battleLogModel.refresh();
				_log.instance.LogError(LogTag, "couldn't find player log");
			}
		}

		private string getActivityId()
		{
			if (_wrapper == null)
				return null;
			
			// Missing active data leaves the instance part empty, e.g. id 7 gives "tour_7_"
			// instead of "tour_7_abc" for instance "abc".
			var instanceActive = _wrapper.data?.active?.instance_id ?? string.Empty;
			return $"tour_{_wrapper.id}_{instanceActive}";
		}
	}
}
