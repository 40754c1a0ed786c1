/*
 * Displays the team, available and enemy hero lists and turns clicks into swap and remove
 * requests; the team itself is changed only by whoever handles those events. Available heroes are
 * filtered by the selected tab, and a hero already in the team appears on no tab. A team refresh
 * clears the pending selection and refreshes the inventory, which in turn refreshes the tab panel.
 * Prices, buffs, difficulty, modifier and timer are display setters, and Update counts the timer
 * down. The battle and auto-battle buttons both raise onAttack, after setting isAutoBattle
 * accordingly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Battle;
using GameGUI.ListView;
using GameGUI.Other;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
	/// <summary>
	/// Окно подготовки к бою: команда игрока, доступные герои (по вкладкам), враги, сложность по весу команд,
	/// баффы сторон, модификатор, таймер, цена боя и автобоя, кнопки боя, автобоя и тактик.
	/// Нажатие на героя из списка ставит его в команду (на место выбранного героя команды), двойное нажатие на героя команды убирает его.
	/// </summary>
	public class BattlePrepareWindow : GUIDialog, IBattlePrepareView, IItemClickedListener, IItemDoubleClickedListener
	{
		/// <summary>
		/// isOnTab returns false for Active, so filtering by it matches no hero.
		/// </summary>
		public enum Tabs
		{
			Effective,
			Recovering,
			Mercs,
			Active
		}

		private const string DifficultyKey = "dialog/battle_prepare/difficulty/{0}";
		private const string BattleButtonKey = "dialog/battle_prepare/button/{0}";
		private const string ModifierKey = "battle/modifier/{0}/name";
		/// <summary>
		/// Prints the name, then the value as a signed whole percent, one buff per line; e.g. 0.15
		/// becomes "+15%" and -0.1 becomes "-10%".
		/// </summary>
		private const string BuffFormat = "{0} {1:+0;-0}%\n";

		[SerializeField]
		private Text _userTitleText;
		[SerializeField]
		private ItemsListView _teamList;
		[SerializeField]
		private ItemsListView _inventoryList;
		[SerializeField]
		private ItemsListView _enemiesList;
		/// <summary>
		/// Team size above which picking an inventory hero replaces a team hero instead of adding
		/// one.
		/// </summary>
		[SerializeField]
		private int _maxTeamSize = 3;

		[SerializeField]
		private Text _difficultyText;
		[SerializeField]
		private Image _difficultyFill;
		[SerializeField]
		private Text _teamWeightText;

		[SerializeField]
		private GameObject _timerRoot;
		[SerializeField]
		private Text _timerText;
		[SerializeField]
		private GameObject _turnsRoot;
		[SerializeField]
		private Text _turnsText;
		[SerializeField]
		private GameObject _modifierRoot;
		[SerializeField]
		private Text _modifierText;
		[SerializeField]
		private Text _playerBuffsText;
		[SerializeField]
		private Text _enemyBuffsText;

		[SerializeField]
		private Button _battleButton;
		[SerializeField]
		private Text _battleButtonText;
		[SerializeField]
		private Text _battlePriceText;
		[SerializeField]
		private Button _autoBattleButton;
		[SerializeField]
		private Text _autoBattlePriceText;
		[SerializeField]
		private Button _tacticsButton;
		[SerializeField]
		private TabPanel _tabs;

		private TabPanel<Tabs> _tabPanel;
		private ItemsListViewEventModel<PlayerHero> _team;
		private ItemsListViewEventModel<PlayerHero> _inventory;
		/// <summary>
		/// Team hero marked by a single click as the one to replace. It is reset after each
		/// inventory pick and each team refresh.
		/// </summary>
		private string _selectedTeamHeroId;
		private RecompenseHelper _battlePrice;
		private RecompenseHelper _autobattlePrice;
		/// <summary>
		/// Seconds remaining; at 0 or below Update does nothing.
		/// </summary>
		private float _timeLeft;

		public event Action<string, string> onHeroesSwap;
		public event Action<string> onHeroRemove;
		public event Action onAttack;
		public event Action onOpenTactics;

		public LockableContainer locker { get; private set; }

		public bool isAutoBattle { get; set; }
		public bool isAutoBattleDebug { get; set; }

		public Tabs currentTab
		{
			set { _tabPanel.currentTab = value; }
		}

		public RecompenseHelper battlePrice
		{
			get { return _battlePrice; }
			set
			{
				_battlePrice = value;
				_battlePriceText.text = RecompenseHelper.amountsText(value);
			}
		}

		public RecompenseHelper autobattlePrice
		{
			get { return _autobattlePrice; }
			set
			{
				_autobattlePrice = value;
				_autoBattlePriceText.text = RecompenseHelper.amountsText(value);
			}
		}

		public bool tacticsButtonVisibility
		{
			get { return _tacticsButton.gameObject.activeSelf; }
			set { _tacticsButton.gameObject.SetActive(value); }
		}

		public bool battleButtonVisibility
		{
			get { return _battleButton.gameObject.activeSelf; }
			set { _battleButton.gameObject.SetActive(value); }
		}

		public bool autoBattleButtonVisibility
		{
			get { return _autoBattleButton.gameObject.activeSelf; }
			set { _autoBattleButton.gameObject.SetActive(value); }
		}

		protected override void Awake()
		{
			base.Awake();

			// The tab panel's predicate is true only when some inventory hero belongs to that tab.
			// It is false for every tab until setModels assigns the inventory.
			_tabPanel = _tabs.init<Tabs>(tab => _inventory != null && _inventory.has(hero => isOnTab(tab, hero)));
			_tabPanel.onSelected += tab =>
			{
				// Selecting a tab re-filters the inventory list and refreshes it.
				_inventory.filter(hero => isOnTab(tab, hero));
				_inventory.refresh();
			};

			_battleButton.onClick.AddListener(() =>
			{
				// The auto flag is set before onAttack, because the presenter reads it later in
				// startBattle.
				isAutoBattle = false;
				if (onAttack != null) onAttack();
			});
			_autoBattleButton.onClick.AddListener(() =>
			{
				isAutoBattle = true;
				if (onAttack != null) onAttack();
			});
			_tacticsButton.onClick.AddListener(() =>
			{
				if (onOpenTactics != null) onOpenTactics();
			});

			// Detaches all three list models when the window closes.
			onClosed += view =>
			{
				_teamList.viewModel = null;
				_inventoryList.viewModel = null;
				_enemiesList.viewModel = null;
			};
		}

		private void Update()
		{
			if (_timeLeft <= 0f)
			{
				return;
			}
			// Clamped at zero. The display rounds up, so 0.3 s left shows 0:01.
			_timeLeft = Mathf.Max(0f, _timeLeft - Time.deltaTime);
			_timerText.text = formatTime(Mathf.CeilToInt(_timeLeft));
		}

		private bool isOnTab(Tabs tab, PlayerHero hero)
		{
			// Heroes already in the team are excluded from every tab.
			if (_team.has(teamHero => teamHero.id == hero.id))
			{
				return false;
			}
			switch (tab)
			{
				case Tabs.Effective:
					return hero.isEffective() && !hero.isHire();
				case Tabs.Recovering:
					return !hero.isEffective() && !hero.isHire();
				case Tabs.Mercs:
					return hero.isHire();
			}
			return false;
		}

		public void setModels(ItemsListViewEventModel<PlayerHero> team, ItemsListViewEventModel<PlayerHero> inventory, ItemsListViewModel<GOHero> enemies)
		{
			_team = team;
			_inventory = inventory;
			_teamList.viewModel = team;
			_inventoryList.viewModel = inventory;
			_enemiesList.viewModel = enemies;
			// A team change clears the selection and refreshes the inventory so team membership is
			// checked again. An inventory refresh also refreshes the tab panel.
			_team.onRefresh += refreshInventory;
			_inventory.onRefresh += _tabPanel.refresh;
			// Starts with the Effective filter, which matches the tab the presenter selects right
			// after this call.
			_inventory.filter(hero => isOnTab(Tabs.Effective, hero));
			_inventory.refresh();
		}

		private void refreshInventory()
		{
			_selectedTeamHeroId = null;
			_inventory.refresh();
		}

		public void onItemClicked(GameObject itemGameObject, object itemData, ItemsListView handlerListView)
		{
			var hero = itemData as PlayerHero;
			if (hero == null)
			{
				return;
			}

			// A click in the team list only marks that hero for replacement.
			if (handlerListView == _teamList)
			{
				_selectedTeamHeroId = hero.id;
			}
			else if (handlerListView == _inventoryList)
			{
				// With a free slot, swapping with null adds the hero. With a full team, the
				// selected team hero is replaced, or the last one if none is selected; e.g. a team
				// of 3 with nothing selected replaces current[2].
				if (_team.current.Count < _maxTeamSize)
				{
					if (onHeroesSwap != null) onHeroesSwap(null, hero.id);
				}
				else
				{
					string replaced = _selectedTeamHeroId ?? _team.current[_team.current.Count - 1].id;
					if (onHeroesSwap != null) onHeroesSwap(replaced, hero.id);
				}
				_selectedTeamHeroId = null;
			}
		}

		public void onItemDoubleClicked(GameObject itemGameObject, object itemData, ItemsListView handlerListView)
		{
			var hero = itemData as PlayerHero;
			if (hero != null && handlerListView == _teamList && onHeroRemove != null)
			{
				onHeroRemove(hero.id);
			}
		}

		public void setDifficulty(BattleDifficulty difficulty, int teamWeight, bool instant)
		{
			// The localization key uses the lowercased enum name.
			GetComponent<GUILocalized>().translate(string.Format(DifficultyKey, difficulty.ToString().ToLower()), _difficultyText);
			// The fill is (index + 1) divided by the number of difficulty values; with four values
			// numbered 0 to 3, value 0 fills 0.25 and value 3 fills 1.
			_difficultyFill.fillAmount = ((int)difficulty + 1f) / Enum.GetValues(typeof(BattleDifficulty)).Length;
			_teamWeightText.text = teamWeight.ToString();
		}

		public void setBossDifficulty(string bossName)
		{
			GetComponent<GUILocalized>().translate(string.Format(DifficultyKey, bossName), _difficultyText);
			// A boss label always shows a full bar.
			_difficultyFill.fillAmount = 1f;
		}

		public void setTimer(int duration)
		{
			_timeLeft = duration;
			// A duration of 0 or less hides the timer and leaves Update idle.
			_timerRoot.SetActive(duration > 0);
			_timerText.text = formatTime(duration);
		}

		public void showTurnsCount(int turnsCount)
		{
			_turnsRoot.SetActive(true);
			_turnsText.text = turnsCount.ToString();
		}

		public void setAutoBattleButton(RecompenseHelper price, bool isActive, bool isShow)
		{
			autobattlePrice = price;
			_autoBattleButton.interactable = isActive;
			autoBattleButtonVisibility = isShow;
		}

		public void hideAutoButton()
		{
			autoBattleButtonVisibility = false;
		}

		public void setModifier(string modifierName)
		{
			bool hasModifier = !string.IsNullOrEmpty(modifierName);
			_modifierRoot.SetActive(hasModifier);
			if (hasModifier)
			{
				GetComponent<GUILocalized>().translate(string.Format(ModifierKey, modifierName), _modifierText);
			}
		}

		public void setBuffs(Dictionary<string, float> playerBuffs, Dictionary<string, float> enemyBuffs, bool isEnemyHasHeroes)
		{
			_playerBuffsText.text = formatBuffs(playerBuffs);
			// Enemy buff text is hidden when there are no enemies but is still filled in.
			_enemyBuffsText.gameObject.SetActive(isEnemyHasHeroes);
			_enemyBuffsText.text = formatBuffs(enemyBuffs);
		}

		public void setBattleButtonText(BattleTypeCapture type)
		{
			GetComponent<GUILocalized>().translate(string.Format(BattleButtonKey, type), _battleButtonText);
		}

		public void setHardModeView()
		{
			windowSpecialized = Interfaces.GameGUI.WindowSpecialized.HardMode;
		}

		/// <summary>
		/// The presenter calls setHardModeView after this, so a hard-mode battle overrides the
		/// style chosen from its type.
		/// </summary>
		public void setSpecWindow(BattleType type)
		{
			switch (type)
			{
				case BattleType.Boss:
					windowSpecialized = Interfaces.GameGUI.WindowSpecialized.Clan;
					break;
				case BattleType.Tournament:
				case BattleType.ClanWar:
				case BattleType.PvPShip:
				case BattleType.PVPBuilding:
					windowSpecialized = Interfaces.GameGUI.WindowSpecialized.Pvp;
					break;
				case BattleType.HardModeEncounter:
					windowSpecialized = Interfaces.GameGUI.WindowSpecialized.HardMode;
					break;
				default:
					windowSpecialized = Interfaces.GameGUI.WindowSpecialized.Pve;
					break;
			}
		}

		public void setUserTitle(string enemyId, string activityId)
		{
			_userTitleText.gameObject.SetActive(!string.IsNullOrEmpty(enemyId));
			_userTitleText.text = enemyId;
		}

		public void close(bool force)
		{
			close(force, true);
		}

		public void lockMe(string lockedText, LockReason reason)
		{
			locker = locker ?? new LockableContainer();
			// The locker is created once and reused. It covers the battle and auto-battle buttons
			// and attaches to the battle button's parent.
			locker.init(null, new[] { _battleButton.gameObject, _autoBattleButton.gameObject });
			locker.lockMe(this, _battleButton.transform.parent, lockedText, null, reason);
		}

		public void unlockMe()
		{
			locker.unlockNotNull();
		}

		private static string formatBuffs(Dictionary<string, float> buffs)
		{
			var result = new StringBuilder();
			// Null input gives empty text; for other input the trailing newline of the last entry
			// is trimmed.
			if (buffs == null)
			{
				return string.Empty;
			}
			foreach (var buff in buffs)
			{
				result.AppendFormat(BuffFormat, buff.Key, buff.Value * 100f);
			}
			return result.ToString().TrimEnd('\n');
		}

		private static string formatTime(int seconds)
		{
			TimeSpan time = TimeSpan.FromSeconds(seconds);
			// Minutes are counted in total and do not wrap at hours, so 3725 s gives "62:05".
			return string.Format("{0}:{1:00}", (int)time.TotalMinutes, time.Seconds);
		}
	}
}
