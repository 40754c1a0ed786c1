/*
 * Lets the player pick up to three defenders. A scrolling carousel shows the inventory heroes and
 * a list view shows the current team. Clicks on either side never edit the team directly; they
 * only raise onHeroesSwap or onHeroRemove, and the team list's onAdded and onRemoving handlers
 * animate portraits as that list changes. setModels must run before the carousel is built, because
 * updateScrollContent reads the inventory model. setAcceptButtonState and setNextWeight drive the
 * accept button and the weight readout, and a successful pay-button click is relayed as
 * onChangeTeam.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameGUI.ListView;
using GameGUI.Carousel;
using GameGUI.Animations;
using GameGUI.Notification;
using Data.GameObjects;
using Platform;
using Core;

namespace GameGUI.Screens
{

public class PrepareDefendersWindow : GUIDialog, IItemClickedListener, IItemDoubleClickedListener, ICarouselFactory<PlayerHero>
{
	private const string LogTag = "PrepareDefendersWindow";

	private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
	private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
	private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
	private readonly LazyInjection<IGUIAnimation> _guiAnimation = new LazyInjection<IGUIAnimation>();

	[SerializeField] private CarouselVerticalScroller _scrollRect;
	[SerializeField] private PrepareDefenderCarouselHeroPortrait _heroPortraitPrefab;
	[SerializeField] private ItemsListView _teamList;
	[SerializeField] private Image _payButtonImg;
	[SerializeField] private PayElement _payButton;
	[SerializeField] private GameObject _payButtonContent;
	[SerializeField] private GameObject _noChangesButtonContent;
	[SerializeField] private Text _oldWeight;
	[SerializeField] private GameObject _weightArrow;
	[SerializeField] private Text _newWeight;

	private Carousel<PlayerHero> _carousel;
	private List<PrepareDefenderCarouselHeroPortrait> _inventoryItems = new List<PrepareDefenderCarouselHeroPortrait>();

	private ItemsListViewEventModel<PlayerHero> _inventory;
	/// <summary>
	/// Holds the pending finish task for each animated team portrait. clearCurrentAnimation cancels
	/// and removes an entry before a new animation adds one, so Add never meets an existing key.
	/// </summary>
	private readonly Dictionary<GameObject, ISchedulerTask> _animationTasks = new Dictionary<GameObject, ISchedulerTask>();
	public event Action<string, string> onHeroesSwap;
	public event Action<string> onHeroRemove;
	public event Action onChangeTeam;



	/// <summary>
	/// Transform of the pay button, for callers that need to anchor to it.
	/// </summary>
	public Transform toolTipButton
	{
		get
		{
			return _payButton.transform;
		}
	}

	protected override void Start()
	{
		base.Start();
		StartCoroutine(WaitCoroutine());

	}

	/// <summary>
	/// Waits for the end of the first frame and then until the window is active in the hierarchy,
	/// and only then builds the carousel and calls TryReady.
	/// </summary>
	private System.Collections.IEnumerator WaitCoroutine()
	{
		yield return new WaitForEndOfFrame();
		while (!gameObject.activeInHierarchy)
		{
			yield return null;
		}
		updateScrollContent();
		TryReady();
	}

	protected override void Awake()
	{
		base.Awake();
		Func<GameObject, HeroPortrait> getPortrait = (GameObject go) => { return go.GetComponent<HeroPortrait>(); };

		_payButton.onClickedCheckSuccess += onChangeTeamClicked;

		// Runs for each team entry bound to a GameObject: it initialises a small portrait,
		// reattaches the upgrade notification and resets the tint to white.
		_teamList.onSetData += (data, go) =>
		{
			HeroPortrait p = getPortrait(go);
			p.initFromCast(data, HeroPortrait.HeroPortraitSize.Small);
			addUpgradeNotification(data, go);
			p.colorize(Color.white, 1);
		};

		// A new team portrait pops in. It starts at scale zero with its animator off, and an
		// easeOutBack tween grows it. A scheduler task fired after the same duration then forces
		// scale one and turns the animator back on, so the end state holds even if the tween is
		// stopped.
		_teamList.onAdded += (GameObject item) =>
		{
			HeroPortrait portrait = item.GetComponent<HeroPortrait>();
			//Prevent desync
			portrait.animator.enabled = false;
			portrait.transform.localScale = Vector3.zero;

			// Cancels any earlier pop or shrink on the same object, so two tweens and two finish
			// tasks never run against each other.
			clearCurrentAnimation(item);
			// The duration is in seconds and is multiplied by 1000 below, because the scheduler
			// takes milliseconds.
			float time = GUIConstant.animationDuration(0.4f);
			ISchedulerTask animationTask =
					_scheduler.instance.schedule(
						(int)(time * 1000),
						(value) =>
						{
							portrait.transform.localScale = Vector3.one;
							portrait.animator.enabled = true;
						}
					);
			_animationTasks.Add(item, animationTask);
			iTween.ScaleTo(
				item,
				iTween.Hash(
					"scale", Vector3.one,
					"time", time,
					"easeType", iTween.EaseType.easeOutBack,
					"ignoreTimeScale", true
				)
			);
		};
		// A removed team portrait has its button and animator disabled, so it cannot be clicked or
		// re-animated while it shrinks to a tenth of its size. Once the tween time has passed, the
		// scheduled task hands it to SceneUtils.disableDestroy.
		_teamList.onRemoving += (GameObject item) =>
		{
			item.GetComponent<Button>().enabled = false;
			item.GetComponent<Animator>().enabled = false;

			clearCurrentAnimation(item);
			float time = GUIConstant.animationDuration(0.3f);
			ISchedulerTask animationTask =
					_scheduler.instance.schedule(
						(int)(time * 1000),
						(value) =>
						{
							SceneUtils.disableDestroy(ref item);
						}
					);
			_animationTasks.Add(item, animationTask);

			iTween.ScaleTo(item,
							iTween.Hash("scale", new Vector3(0.1f, 0.1f, 0.1f),
										"time", time,
										"ignoreTimeScale", true)
							);
		};

	}

	/// <summary>
	/// Carousel factory callback. It instantiates a portrait under the given parent and hands it
	/// the team view model plus this window's click, double-click and notification callbacks. It
	/// also records the portrait so updateScrollContent can destroy it on the next rebuild.
	/// </summary>
	public ICarouselItem<PlayerHero> Create(RectTransform parent)
	{
		PrepareDefenderCarouselHeroPortrait p = _heroPortraitPrefab.gameObject.InstantiateInParent<PrepareDefenderCarouselHeroPortrait>(parent, false);

		p.SetEnvironment((ItemsListViewModel<PlayerHero>)_teamList.viewModel, onInventoryItemClicked, onInventoryItemDoubleClicked, addUpgradeNotification);
		_inventoryItems.Add(p);

		return p;
	}

	/// <summary>
	/// One-shot setup: a second call finds the team view model already set, logs an error and
	/// changes nothing. The inventory's onRefresh is hooked so that each refresh rebuilds the
	/// carousel.
	/// </summary>
	public void setModels(ItemsListViewEventModel<PlayerHero> team, ItemsListViewEventModel<PlayerHero> inventory)
	{
		if (_teamList.viewModel != null)
		{
			_log.instance.LogError(LogTag, "already set up");
			return;
		}
		_teamList.viewModel = team;
		_inventory = inventory;

		_inventory.onRefresh += updateScrollContent;
		_inventory.refresh();
	}

	/// <summary>
	/// Handles a click on a team portrait; data that is not a PlayerHero is ignored. Otherwise it
	/// requests removal through onHeroRemove and raises the interaction event. The inventory
	/// portrait with the same id, if one exists, then updates its selection state.
	/// </summary>
	public void onItemClicked(GameObject itemGameObject, object itemData, ItemsListView handlerListView)
	{
		PlayerHero clickedHero = itemData as PlayerHero;
		if (clickedHero == null)
		{
			return;
		}

		removeHero(clickedHero.id);

		_eventDispatcher.instance.executeEvent("hero_portrait_interact", ItemsListView.ClickType.Click);

		PrepareDefenderCarouselHeroPortrait ranekrListHengerPortrait = Common.Utils.find(_inventoryItems, (x) => x.Data.id == clickedHero.id);
		if (ranekrListHengerPortrait != null)
		{
			ranekrListHengerPortrait.setHeroSelected();
		}
	}

	public void setAcceptButtonState(Game.Auxiliary.RecompenseHelper recompence, bool changeAvalible, bool isChanged)
	{
		// hasPays needs all three conditions: a changed team, a non-null recompense and non-empty
		// recompense info. Only then does the pay content show, with that cost set as required;
		// otherwise the no-changes content shows and required is cleared. The sprite depends only
		// on changeAvalible.
		bool hasPays = isChanged && recompence != null && !Game.Auxiliary.RecompenseHelperInfo.getInfo(recompence).isEmpty;
		_noChangesButtonContent.gameObject.SetActive(!hasPays);
		_payButtonContent.gameObject.SetActive(hasPays);
		if (hasPays)
		{
			_payButton.required = recompence;
		}
		else
		{
			_payButton.required = null;
		}
		_payButtonImg.sprite = changeAvalible ? GUIConstant.ButtonAction : GUIConstant.ButtonLocked;
	}

	/// <summary>
	/// Always shows startWeight as the old value. With no team change, the arrow and the new value
	/// are hidden. Otherwise the new value counts from startWeight to nextWeight over half a
	/// second, or at once when instant is set.
	/// </summary>
	public void setNextWeight(int startWeight, int nextWeight, bool isTeamChanged, bool instant)
	{
		_oldWeight.text = GUIUtils.formatNumber(startWeight);
		if (isTeamChanged == false)
		{
			_newWeight.gameObject.SetActive(false);
			_weightArrow.gameObject.SetActive(false);
		}
		else
		{
			// If the new value was hidden, it first takes the old text, so it does not show a
			// leftover number before the animation updates it.
			if (!_newWeight.gameObject.activeSelf)
			{
				_newWeight.text = _oldWeight.text;
			}
			_newWeight.gameObject.SetActive(true);
			_weightArrow.gameObject.SetActive(true);

			_guiAnimation.instance.changeNumber(
				new NumberAdditionSettings()
				{
					target = _newWeight.gameObject,
					from = startWeight,
					to = nextWeight,
					time = instant ? 0 : 0.5f,
					onChange = (float value) =>
					{
						_newWeight.text = GUIUtils.formatNumber(Common.Utils.roundFloat(value));
					}
				}
			);
			// The colour follows the direction of change. With startWeight 1000, a nextWeight of
			// 1200 gives Hard, 800 gives Easy and 1000 gives Normal. The enum value is used as an
			// index into DifficultyColors.
			Game.Battle.BattleDifficulty difficulty;
			if (nextWeight > startWeight)
				difficulty = Game.Battle.BattleDifficulty.Hard;
			else if (nextWeight < startWeight)
				difficulty = Game.Battle.BattleDifficulty.Easy;
			else
				difficulty = Game.Battle.BattleDifficulty.Normal;

			_newWeight.color = GUIConstant.DifficultyColors[(int)difficulty];
		}
	}

	#region IItemDoubleClickedListener implementation
	public void onItemDoubleClicked(GameObject itemGameObject, object itemData, ItemsListView handlerListView)
	{
		handleDoubleClick(itemData, handlerListView.viewModel.currentList);
	}
	#endregion

	/// <summary>
	/// Clears any Notifiable and NotificationWidget left on a reused portrait, then registers a
	/// hero-upgrade notification keyed by the hero id; data must be a PlayerHero or the cast
	/// throws. Once the widget is created, its background and text become target graphics of the
	/// portrait's ButtonExtended, so they follow the button's visual states.
	/// </summary>
	private void addUpgradeNotification(object data, GameObject go)
	{
		go.removeComponent<Notifiable>(true);
		NotificationWidget widget = go.transform.GetComponentInChildren<NotificationWidget>();
		if (widget != null)
		{
			Destroy(widget.gameObject);
		}
		NotifiableTarget target = go.notifyAboutMe(((PlayerHero)data).id, NotificationType.HeroUpgrade);
		target.onWidgetCreated += (GameGUI.Notification.NotificationWidget nw) =>
		{
			ButtonExtended b = go.GetComponent<ButtonExtended>();
			b.addTargetGraphic(nw.bkg);
			b.addTargetGraphic(nw.text);
		};
	}

	private void onInventoryItemDoubleClicked(object itemData)
	{
		handleDoubleClick(itemData, _inventory.currentList);
	}

	/// <summary>
	/// Both double-click paths open HeroInfoScreen with the list the hero came from, either the
	/// team or the inventory.
	/// </summary>
	private void handleDoubleClick(object itemData, System.Collections.IList itemsList)
	{
		HeroInfoScreen.onHeroInfo(itemsList, itemData);
	}

	/// <summary>
	/// Rebuilds the carousel from scratch. It destroys every portrait made by Create, clears the
	/// list, then creates a new carousel with this window as its factory and fills it from the
	/// inventory's current items.
	/// </summary>
	private void updateScrollContent()
	{
		foreach (PrepareDefenderCarouselHeroPortrait p in _inventoryItems)
		{
			Destroy(p.gameObject);
		}
		_inventoryItems.Clear();
		_carousel = new Carousel<PlayerHero>(_scrollRect, this, null, null, 2);
		_carousel.ResetScroller();
		_carousel.Init(_inventory.current);
	}

	/// <summary>
	/// Cancels the item's pending finish task, if it has one, and stops every iTween on the item.
	/// </summary>
	private void clearCurrentAnimation(GameObject item)
	{
		if (_animationTasks.ContainsKey(item))
		{
			_scheduler.instance.remove(_animationTasks[item]);
			_animationTasks.Remove(item);
		}

		iTween.Stop(item);
	}

	private void removeHero(string heroId)
	{
		if (onHeroRemove != null)
		{
			onHeroRemove(heroId);
		}
	}

	#region InventoryHeroList events

	/// <summary>
	/// A click on an inventory hero toggles it. A hero already in the team is removed. Otherwise,
	/// while the team has fewer than 3 heroes, it is added through onHeroesSwap with an empty first
	/// id. With 3 heroes, the team list instead shakes 15 units along local x for half a second.
	/// The interaction event fires in all three cases.
	/// </summary>
	private void onInventoryItemClicked(object itemData)
	{
		PlayerHero hero = itemData as PlayerHero;

		if (hero == null) return;
		if (isHeroSelected((PlayerHero)itemData))
		{
			removeHero(hero.id);
		}
		else if (_teamList.viewModel.currentList.Count < 3)
		{
			onHeroesSwap(string.Empty, hero.id);
		}
		else
		{
			iTween.ShakePosition(_teamList.gameObject, iTween.Hash(
					"time", 0.5f,
					"x", 15f,
					"islocal", true,
					"ignoretimescale", true
				)
			);
		}
		_eventDispatcher.instance.executeEvent("hero_portrait_interact", ItemsListView.ClickType.Click);
	}

	/// <summary>
	/// Toggles the portrait's success state and darkens it when its hero is in the team.
	/// </summary>
	private void setHeroSelected(PlayerHero data, GameObject go)
	{
		bool isHeroSelected = this.isHeroSelected(data);
		go.toggleSuccess(isHeroSelected);
		go.GetComponent<HeroPortrait>().setDarkened(isHeroSelected);
	}

	/// <summary>
	/// Membership is decided by id, not by reference, so a different PlayerHero object with the
	/// same id counts as selected.
	/// </summary>
	private bool isHeroSelected(PlayerHero data)
	{
		ItemsListViewModel<PlayerHero> model = (ItemsListViewModel<PlayerHero>)_teamList.viewModel;
		bool team_has_hero = model.has((hero) => hero.id == data.id);
		return team_has_hero;
	}
	#endregion

	/// <summary>
	/// Relays the pay button's successful click as onChangeTeam; nothing happens when no listener
	/// is attached.
	/// </summary>
	private void onChangeTeamClicked()
	{
		if (onChangeTeam != null)
		{
			onChangeTeam();
		}
	}
}
}
