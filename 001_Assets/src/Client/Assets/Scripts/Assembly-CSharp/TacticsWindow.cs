/*
 * Pre-battle tactics window driven from outside. init stores the battle and autobattle callbacks
 * and prices; createTacticGroup adds one group per tactic, and sortTacticGroup and
 * changeGroupWidth then arrange the groups. updateAllFactions builds faction tabs whose clicks
 * raise onFactionSelected, and selectFaction fills the details panel. Tactic sprites are loaded
 * once in Awake and shared by the detail icon and every group. The buttons are wired once in Awake
 * to call whatever callbacks init stored last, so calling init again never stacks listeners.
 */
using System;
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;
using Game.Auxiliary;
using GameGUI;
using GameGUI.Other;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Окно тактик перед боем: группы героев команды по их тактике (иконка, уровень, герои), вкладки фракций
/// с описанием тактики выбранной фракции, кнопки боя и автобоя с ценами.
/// </summary>
public class TacticsWindow : GUIDialog, ILockableView
{
	private const string TacticIconsPath = "GUI/Sprites/icon_tactics";
	private const string BattleButtonKey = "dialog/battle_prepare/button/{0}";
	private const string TacticNameKey = "battle/tactic/{0}/name";
	private const string TacticDescriptionKey = "battle/tactic/{0}/description";

	[SerializeField]
	private Transform _groupsContainer;
	[SerializeField]
	private TacticsWindowGroup _groupPrefab;
	[SerializeField]
	private float _wideGroupWidth = 400f;

	[SerializeField]
	private Transform _factionsContainer;
	[SerializeField]
	private Button _factionButtonPrefab;

	[SerializeField]
	private Text _factionNameText;
	[SerializeField]
	private Image _factionColorImage;
	[SerializeField]
	private TacticIcon _selectedTacticIcon;
	[SerializeField]
	private Text _tacticNameText;
	[SerializeField]
	private Text _tacticDescriptionText;

	[SerializeField]
	private Button _battleButton;
	[SerializeField]
	private Text _battleButtonText;
	[SerializeField]
	private Text _battlePriceText;
	[SerializeField]
	private Text _autobattlePriceText;

	public Button autobattleButton;
	public Button autobattleLockButton;

	public event Action<string> onFactionSelected;

	private readonly List<TacticsWindowGroup> _groups = new List<TacticsWindowGroup>();
	private Sprite[] _tacticSprites;
	private Action _toBattle;
	private Action _onAutobattle;

	public LockableContainer locker { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		// The sprites are loaded once here and shared with the detail icon and every group created
		// later, so Awake must run before createTacticGroup.
		_tacticSprites = Resources.LoadAll<Sprite>(TacticIconsPath);
		_selectedTacticIcon.setIconsCache(_tacticSprites);

		// The listeners read the fields at click time, so a click before init does nothing and a
		// later init swaps the action.
		_battleButton.onClick.AddListener(() =>
		{
			if (_toBattle != null) _toBattle();
		});
		autobattleButton.onClick.AddListener(() =>
		{
			if (_onAutobattle != null) _onAutobattle();
		});
	}

	public void init(int heroesCount, bool isAutobattle, bool isAutoBattleVisible, RecompenseHelper battlePrice, RecompenseHelper autobattlePrice, Action toBattle, Action onAutobattle)
	{
		_toBattle = toBattle;
		_onAutobattle = onAutobattle;

		// With no heroes, both battle buttons are disabled.
		_battleButton.interactable = heroesCount > 0;
		autobattleButton.interactable = heroesCount > 0;
		// If autobattle is visible and available, the real button shows; if visible but
		// unavailable, the lock button shows; if not visible, both are hidden.
		autobattleButton.gameObject.SetActive(isAutoBattleVisible && isAutobattle);
		autobattleLockButton.gameObject.SetActive(isAutoBattleVisible && !isAutobattle);

		_battlePriceText.text = RecompenseHelper.amountsText(battlePrice);
		_autobattlePriceText.text = RecompenseHelper.amountsText(autobattlePrice);
	}

	public void setBattleButtonText(BattleTypeCapture type)
	{
		GetComponent<GUILocalized>().translate(string.Format(BattleButtonKey, type), _battleButtonText);
	}

	public void createTacticGroup(BattleTacticExtension tactic, GOHero[] heroes)
	{
		// Each call adds another group to the container and the list; nothing in this class clears
		// them.
		TacticsWindowGroup group = Instantiate(_groupPrefab, _groupsContainer);
		group.gameObject.SetActive(true);
		group.init(tactic, heroes, _tacticSprites);
		_groups.Add(group);
	}

	// Группы с большим числом героев (выше уровень тактики) первыми
	public void sortTacticGroup()
	{
		// The comparer swaps its arguments to sort by tactic level, highest first (levels 1, 3, 2
		// become 3, 2, 1). The sibling indices then reorder the layout to match.
		_groups.Sort((first, second) => second.tactic.Level.CompareTo(first.tactic.Level));
		for (int i = 0; i < _groups.Count; i++)
		{
			_groups[i].transform.SetSiblingIndex(i);
		}
	}

	public void changeGroupWidth()
	{
		foreach (TacticsWindowGroup group in _groups)
		{
			// Only groups with two or more heroes get the wide preferred width; the others keep
			// the prefab's width.
			if (group.heroesCount > 1)
			{
				group.GetComponent<LayoutElement>().preferredWidth = _wideGroupWidth;
			}
		}
	}

	public void updateAllFactions(string[] factions)
	{
		foreach (string faction in factions)
		{
			// The click lambda captures this local, so each button raises onFactionSelected with
			// its own faction name.
			string factionName = faction;
			Button button = Instantiate(_factionButtonPrefab, _factionsContainer);
			button.gameObject.SetActive(true);
			button.name = factionName;
			GetComponent<GUILocalized>().translate(string.Format("faction/{0}/name", factionName), button.GetComponentInChildren<Text>());
			button.onClick.AddListener(() =>
			{
				if (onFactionSelected != null) onFactionSelected(factionName);
			});
		}
	}

	public void selectFaction(string factionName, Color color, string tacticId, BattleTactic tactic)
	{
		GetComponent<GUILocalized>().translate(string.Format("faction/{0}/name", factionName), _factionNameText);
		_factionColorImage.color = color;
		// The detail icon is shown at level 1, unlike the groups, which show the tactic's level.
		_selectedTacticIcon.show(tacticId, 1);
		GetComponent<GUILocalized>().translate(string.Format(TacticNameKey, tacticId), _tacticNameText);
		GetComponent<GUILocalized>().translate(string.Format(TacticDescriptionKey, tacticId), _tacticDescriptionText);
	}

	public void lockMe(string lockedText, LockReason reason)
	{
		// The container is created on the first lock and reused after that. Its init runs again on
		// every lock with both battle buttons.
		locker = locker ?? new LockableContainer();
		locker.init(null, new[] { _battleButton.gameObject, autobattleButton.gameObject });
		locker.lockMe(this, _battleButton.transform.parent, lockedText, null, reason);
	}

	public void unlockMe()
	{
		locker.unlockNotNull();
	}
}
