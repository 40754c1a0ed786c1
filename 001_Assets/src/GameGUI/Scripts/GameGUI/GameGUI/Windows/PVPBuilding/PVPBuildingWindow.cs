/*
 * Displays one PvP building in a Unity window and sends its button clicks to a
 * PvPBuildingPresenter, which fills the window back through the setters and methods of
 * IPvPBuildingView. Troop, top-player and statistics widgets are created or reused as the
 * presenter pushes new data. One flag, _additionalWindowShowed, is shared by both sub-windows
 * (taunt message and statistics): it changes uiMode, hides the show-statistics button and drives
 * one slot of the message button's Disabler. setOwnerProfile drives the Disabler's other slot. The
 * presenter must be assigned before any button is clicked, and OnDestroy shuts it down.
 */
using System.Collections.Generic;
using Common;
using Core;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.MapObjects.Labels;
using Game.PvP;
using Game.PvP.Building;
using Game.Quest;
using static Game.SceneObjects;
using GameGUI.Animations;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.TauntMessage;
using GameGUI.Widgets;
using Interfaces.GameGUI;
using Platform;
using StringInject;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI.Windows.PVPBuilding
{
	public class PVPBuildingWindow : GameplayWindow, IPvPBuildingView
	{
		/// <summary>
		/// Slot indices for the message button's Disabler: setOwnerProfile writes slot 0 from the
		/// ownership flag and toggleSubWindow writes slot 1 from whether a sub-window is open.
		/// </summary>
		private const int OwnerWatch = 0;
		private const int WindowWatch = 1;
		
		/// <summary>
		/// Delay handed to the scheduler before the message button is made interactable again after
		/// a taunt is selected.
		/// </summary>
		private const int MessageSubWindowTimeout = 10000;
		private const int MinimumBuildingNameVisibleLength = 5;
		/// <summary>
		/// Size used for both the owner's profile widget and each entry in the top list.
		/// </summary>
		private const float TopProfileSize = 100f;
		private const string LogTag = "PVPBuildingWindow";
		
		private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
		private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

		public PvPBuildingPresenter presenter { get; set; }
		
		[SerializeField] private TextMeshProUGUI _buildingName;
		[SerializeField] private GameObject _missionLocked;
		[SerializeField] private GameObject _ownerProfileTitle;
		[SerializeField] private TextMeshProUGUI _ownerSelfText;
		[SerializeField] private ItemsListView _troopsList;
		[SerializeField] private GameObject _progressContainer;
		[SerializeField] private Text _progressBarText;
		[SerializeField] private Slider _progressSlider;
		[SerializeField] private Image _progressInner;
		[SerializeField] private GameObject _rewardsText;
		[SerializeField] private RewardPanel _rewardPanel;
		[SerializeField] private Button _buttonFight;
		[SerializeField] private Button _buttonClaim;
		[SerializeField] private Button _buttonLocked;
		[SerializeField] private Button _buttonClosed;
		[SerializeField] private Button _hideStatisticsButton;
		[SerializeField] private Button _messageSubWindowButton;
		[SerializeField] private Button _showStatisticsButton;
		[SerializeField] private GameObject _inProgressText;
		[SerializeField] private GameObject _infoSubWindow;
		[SerializeField] private Transform _tops;
		[SerializeField] private Text _statisticsItem;
		[SerializeField] private Image _subBackground;
		
		private ProfileView _ownerProfile;
		private TauntMessageSubWindow _messageSubWindow;
		private Disabler __m;
		private HeroPortraitInfoMenu _heroInfoMenu;
		private TauntMessenger __messenger;
		
		private string _buildingId;
		private string _messageId;
		private bool _additionalWindowShowed;
		/// <summary>
		/// While a sub-window is open the top currency bar is dropped from the mode;
		/// toggleSubWindow fires interface_uimodechanged so the new value is read again.
		/// </summary>
		public override UIMode uiMode => UIMode.Background_Labels | (_additionalWindowShowed ? UIMode.none : UIMode.Top_Currency);
		public bool infoSubWindowVisible => _infoSubWindow.activeSelf;

		/// <summary>
		/// Built on first access, because it needs _messageSubWindowButton.
		/// </summary>
		private Disabler _messageButtonDisabler
		{
			get
			{
				if (__m == null) __m = Disabler.init(_messageSubWindowButton, OwnerWatch, WindowWatch);
				return __m;
			}
		}

		public LockableContainer locker { get; private set; }

		private TauntMessenger _messenger
		{
			get
			{
				if (__messenger == null)
				{
					var mapInstance = SceneUtils.objectByName<PvPBuilding>(buildingObjectId);
					if (mapInstance != null)
					{
						__messenger = mapInstance.GetComponentInChildren<TauntMessenger>();
					}
				}

				return __messenger;
			}
		}


		public int progressMax
		{
			set => _progressSlider.maxValue = value;
		}

		public int progressValue
		{
			set => _progressSlider.value = value;
		}

		public string progressBarText
		{
			set => _progressBarText.text = value;
		}

		/// <summary>
		/// The presenter sets this to the title building id, which may be an inherited id rather
		/// than the building type.
		/// </summary>
		public string buildingObjectId { get; set; }

		/// <summary>
		/// Only passed to the taunt sub-window when that sub-window is first created.
		/// </summary>
		public string buildingId
		{
			set => _buildingId = value;
		}

		/// <summary>
		/// The owner profile widget exists only after setOwnerProfile has run for a non-owner, so
		/// it may still be null here.
		/// </summary>
		public bool ownerProfileVisible
		{
			set
			{
				if (_ownerProfile != null) _ownerProfile.gameObject.SetActive(value);
				_ownerProfileTitle.gameObject.SetActive(value);
			}
		}

		public bool claimButtonVisibility
		{
			get => _buttonClaim.gameObject.activeSelf;
			set => _buttonClaim.gameObject.SetActive(value);
		}

		public bool attackButtonVisibility
		{
			get => _buttonFight.gameObject.activeSelf;
			set => _buttonFight.gameObject.SetActive(value);
		}

		public bool closedButtonVisibility
		{
			get => _buttonClosed.gameObject.activeSelf;
			set => _buttonClosed.gameObject.SetActive(value);
		}

		public bool lockedButtonVisibility
		{
			get => _buttonLocked.gameObject.activeSelf;
			set => _buttonLocked.gameObject.SetActive(value);
		}
		
		public bool progressVisibility
		{
			get => _progressSlider.gameObject.activeSelf;
			set
			{
				_progressSlider.gameObject.SetActive(value);
				_progressContainer.gameObject.SetActive(value);
			}
		}

		public bool progressTextVisibility
		{
			get => _inProgressText.activeSelf;
			set => _inProgressText.SetActive(value);
		}
		
		/// <summary>
		/// Hiding always applies, but showing is skipped while a sub-window is open, so a presenter
		/// refresh cannot bring the button back over an open sub-window.
		/// </summary>
		public bool showStatButtonVisibility
		{
			set
			{
				if (!value || !_additionalWindowShowed)
				{
					_showStatisticsButton.gameObject.SetActive(value);
				}
			}
		}

		public Vector3 claimButtonPosition => _buttonClaim.transform.position;

		/// <summary>
		/// Stored only as the visibility of the "self" label; the hero info menu reads it lazily
		/// through a callback.
		/// </summary>
		private bool ownerSelf
		{
			get => _ownerSelfText.gameObject.activeSelf;
			set => _ownerSelfText.gameObject.SetActive(value);
		}

		public void onError(string error)
		{
			_log.instance.LogError(LogTag, error);
		}

		/// <summary>
		/// The tutorial flag is read once here, so portraits filled later still use the value seen
		/// at Awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			var tutorialFinished = TheGame.ioc.getClass<IPlayerState>().state.getGlobalFlag(GlobalFlags.tutorial_finished);
			_buttonFight.onClick.AddListener(() => { presenter.onAttackHandler(); });
			_buttonClaim.onClick.AddListener(() => { presenter.onClaimRewardHandler(); });
			_troopsList.viewModel = new ItemsListViewEventModel<GOHero>();
			_troopsList.onSetData += (data, go) =>
			{
				var heroPortrait = go.GetComponent<HeroPortrait>();
				heroPortrait.initFromCast(data, HeroPortrait.HeroPortraitSize.Medium);
				if (tutorialFinished)
				{
					// One info menu is loaded for the first portrait and then attached to every
					// later portrait.
					_heroInfoMenu = _heroInfoMenu ?? HeroPortraitInfoMenu.load(heroPortrait, () => ownerSelf);
					HeroPortraitInfoMenu.append(heroPortrait, _heroInfoMenu);
				}
				else
				{
					heroPortrait.interactable = false;
				}
			};
			// Runs when a slot's hero changes in place. Example: a slot with the same hero name
			// whose new entry compares better gets the upgrade animation, and the upgrade sound
			// plays too if the level differs. A different name, or a worse entry, gets the replace
			// animation. An equal comparison plays nothing.
			_troopsList.onResetData += (was, now, go) =>
			{
				var heroBefore = (GOHero) was;
				var hero = (GOHero) now;
				var heroPortrait = go.GetComponent<HeroPortrait>();
				if (heroBefore.HeroName != hero.HeroName)
				{
					heroPortrait.animateReplaced(heroBefore, hero);
				} else {
					var compareIsBetter = hero.compareIsBetter(heroBefore);
					if (compareIsBetter > 0)
					{
						if (heroBefore.level != hero.level && heroBefore.HeroName == hero.HeroName)
						{
							heroPortrait.playUpgradeSound();
						}
						heroPortrait.animateUpgraded(heroBefore, hero);
					} else if (compareIsBetter < 0)
					{
						heroPortrait.animateReplaced(heroBefore, hero);
					}
				}
			};
			_buttonLocked.onClick.AddListener(() => { Tooltip.show("pvp_building_busy", _buttonLocked); });
			_buttonClosed.onClick.AddListener(() => { Tooltip.show("pvp_building_closed", _buttonClosed); });
			
			// The sub-window is loaded on the first click and then reused. Selecting a message
			// disables this button until the scheduled re-enable.
			_messageSubWindowButton.onClick.AddListener(() =>
			{
				if (_messageSubWindow == null)
				{
					_messageSubWindow = guiLoader.instance.loadPanel<TauntMessageSubWindow>(transform);
					_messageSubWindow.initBuilding(_buildingId, _messageId);
					_messageSubWindow.onSelected += () =>
					{
						updateMessageSubWindowButtonInteractable(false);
					};
					_messageSubWindow.onHide += () => { toggleSubWindow(_messageSubWindow.gameObject, false); };
				}

				toggleSubWindow(_messageSubWindow.gameObject, true);
			});
			_hideStatisticsButton.onClick.AddListener(() => { toggleSubWindow(_infoSubWindow, false); });
			_showStatisticsButton.onClick.AddListener(() => { toggleSubWindow(_infoSubWindow, true); });
			// Starts with statistics closed; this also resets _additionalWindowShowed and raises
			// the UI-mode event.
			toggleSubWindow(_infoSubWindow, false);
			// The statistics text is only a template; setAttackStatistics clones it.
			_statisticsItem.gameObject.SetActive(false);
			GUIUtils.setBackWindowSpec(_subBackground, null, WindowSpecialized.Pvp);
		}

		/// <summary>
		/// Takes object so it can serve as the scheduler callback. A false value sets the button
		/// non-interactable and schedules this method again with true. The null check covers a
		/// callback arriving after the button is gone.
		/// </summary>
		private void updateMessageSubWindowButtonInteractable(object valueObj)
		{
			if (_messageSubWindowButton == null)
			{
				return;
			}
			var value = (bool) valueObj;
			if (!value)
			{
				_scheduler.instance.schedule(MessageSubWindowTimeout, updateMessageSubWindowButtonInteractable, true);
			}
			_messageSubWindowButton.interactable = value;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (presenter != null)
			{
				presenter.shutdown();
			}
		}

		public void changeFightButtonTitle(BattleTypeCapture battleType)
		{
			// The battle type's enum name is used as the localization key for the fight button
			// label.
			GetComponent<GUILocalized>().translate(battleType.ToString(), _buttonFight.GetComponentInChildren<Text>());
		}

		public void setTitle(string titleBuildingId)
		{
			_buildingName.text = _localization.instance.localizedOrKey(LocPath.RegionObjects.PvpBuildingName(titleBuildingId));
		}

		public void setOwnerProfile(bool isOwner, bool hasReward, string messageId, ProfileId profile)
		{
			// Colour priority is reward first, then owner, then warning for someone else's
			// building.
			var themeColour = hasReward ? GUIConstant.ColorAction : isOwner ? GUIConstant.ColorInfo : GUIConstant.ColorWarning;
			_progressSlider.GetComponent<Image>().color = themeColour;
			_progressInner.color = themeColour;
			ownerSelf = isOwner;
			if (isOwner)
			{
				_ownerSelfText.color = themeColour;
				if (_ownerProfile != null)
				{
					_ownerProfile.gameObject.SetActive(false);
				}
			}
			else
			{
				// Created once, then inserted right after the title among its siblings so it sits
				// under it.
				if (_ownerProfile == null)
				{
					_ownerProfile = guiLoader.instance.loadWidget<ProfileView>(_ownerProfileTitle.transform.parent, false);
					_ownerProfile.transform.SetSiblingIndex(_ownerProfileTitle.transform.GetSiblingIndex() + 1);
					_ownerProfile.init(TopProfileSize);
				}

				_ownerProfile.update(profile.id.ToString());
			}

			_messageId = messageId;
			_messageButtonDisabler.toggle(OwnerWatch, isOwner);
		}

		public void setRewards(RecompenseHelper rewards, RecompenseHelper rewardsAdditional)
		{
			var visibleRewards = rewards.getInfo();
			// The "rewards" caption is hidden when the main rewards carry no visible info.
			_rewardsText.SetActive(!visibleRewards.isEmpty);
			_rewardPanel.setRewards(rewards, rewardsAdditional);
		}

		public void setTroopList(IList<GOHero> heroes)
		{
			setTroopList(heroes, true);
		}

		public void updateCurrencyVisible()
		{
			if (_infoSubWindow != null)
			{
				// Currency is hidden in the stats panel while the statistics sub-window is open.
				global::Game.SceneObjects.StatsPanel.instance.currencyVisible = !_infoSubWindow.activeSelf;
			}
		}

		private void setTroopList(IList<GOHero> current, bool notFromEnhanced)
		{
			_log.instance.LogFormat(LogTag, "updating troops list to: {0}",
				current.enumerableToString(troop => troop.HeroName));
			if (current == null || current.Count == 0)
			{
				_troopsList.gameObject.SetActive(false);
				return;
			}

			// If the number of heroes changed, the whole list is replaced and refreshed. Otherwise
			// heroes are paired by index, so each old/new pair reaches the onResetData handler.
			// Example: 3 heroes before and 3 now gives three per-slot replacements.
			var data = _troopsList.viewModel as ItemsListViewEventModel<GOHero>;
			var previous = data.current;
			_troopsList.gameObject.SetActive(true);
			GetComponent<AnimatorController>().removeGroup("HeroPortraitGroup");
			if (previous.Count != current.Count)
			{
				data.replace(new List<GOHero>(current));
				data.refresh(false);
			}
			else
			{
				for (var i = 0; i < previous.Count; i++)
				{
					data.replace(previous[i], current[i]);
				}
			}
		}

		/// <summary>
		/// Rebuilt from scratch on every call, so the old entries are destroyed first.
		/// </summary>
		public void setTopList(IList<ProfileBase> top)
		{
			_tops.destroyChildren();
			for (var index = 0; index < top.Count; index++)
			{
				var profile = top[index];
				var prf = guiLoader.instance.loadWidget<ProfileView>(_tops, false);
				prf.init(TopProfileSize, layout => { layout.preferredWidth = layout.preferredHeight = TopProfileSize; });
				prf.update(profile.id.ToString());
			}
		}

		/// <summary>
		/// On the first call two clones of the template are made and named "attacks" and
		/// "captures". Later calls find them by those names under the same parent and only update
		/// their text.
		/// </summary>
		public void setAttackStatistics(int captures, int attacks)
		{
			var attacksKey = "attacks";
			var capturesKey = "captures";
			var attacksText = _statisticsItem.transform.parent.gameObject.findChild<Text>(attacksKey);
			Text capturesText;

			if (attacksText == null)
			{
				attacksText = _statisticsItem.dupe();
				attacksText.gameObject.SetActive(true);
				capturesText = _statisticsItem.dupe();
				capturesText.gameObject.SetActive(true);
				attacksText.name = attacksKey;
				capturesText.name = capturesKey;
			}
			else
			{
				capturesText = _statisticsItem.transform.parent.gameObject.findChild<Text>(capturesKey);
			}
			attacksText.text = localization.translate(_statisticsItem, attacksKey).format(attacks).text;
			capturesText.text = localization.translate(_statisticsItem, capturesKey).format(captures).text;
		}

		public void updateName(bool isOwner, bool isLocked)
		{
			// Example: an owned, unlocked building gives "PVPBuildingWindow (Own)". Every other
			// case gives the plain type name.
			name = $"{GetType().Name}{(isOwner && !isLocked ? " (Own)" : string.Empty)}";
		}

		/// <summary>
		/// The container is created once and re-initialised on every lock with the overlay object
		/// and the action buttons.
		/// </summary>
		public void lockMe(string lockedText, LockReason reason)
		{
			locker = locker ?? new LockableContainer();
			locker.init(new[] { _missionLocked },
				new[]
				{
					_messageSubWindowButton.gameObject, _showStatisticsButton.gameObject, _buttonFight.gameObject,
					_buttonClaim.gameObject, _buttonLocked.gameObject, _buttonClosed.gameObject
				});
			locker.lockMe(this, _buttonLocked.transform.parent, lockedText, null, reason);
		}

		public void unlockMe()
		{
			locker.unlockNotNull();
		}

		/// <summary>
		/// Shared by both sub-windows. Opening one hides the show-statistics button, disables the
		/// message button through the window slot and refreshes the UI mode. Closing reverses all
		/// three.
		/// </summary>
		private void toggleSubWindow(GameObject subWindow, bool show)
		{
			_additionalWindowShowed = show;
			subWindow.SetActive(show);
			_showStatisticsButton.gameObject.SetActive(!show);
			_messageButtonDisabler.toggle(WindowWatch, !show);
			_eventDispatcher.instance.executeEventImmediately("interface_uimodechanged", null);
			TryReady();
		}
	}
}
