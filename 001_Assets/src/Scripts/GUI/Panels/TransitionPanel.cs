/*
 * Builds a bottom navigation bar of top-level buttons, some of which open a shared sub-panel of
 * secondary buttons that launch presenters, screens or the store. Awake creates every button from
 * the prefabs, marks those gated by a global flag as locked, and then hides the prefabs and the
 * sub-panel. Tab buttons reuse the one sub-panel: showSubpanel moves the tab's sub-buttons into
 * it, and clearSubButtonPanel parks them back under this panel when another tab opens. The open
 * tab is held in _activeTab, and every change to it broadcasts "otherui_refreshed". Locks are
 * lifted in onGlobalFlagsUpdated as soon as the player's flag for them reads false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using Game;
using Game.Quest;
using Game.Store;
using GameGUI.Animations;
using GameGUI.Notification;
using GameGUI.Screens;
using GameGUI.Windows;
using GameGUI.Windows.Clan;
using GameGUI.Windows.Clan.Ladder;
using GameGUI.Windows.Ladder;
using GameGUI.Windows.League;
using GameGUI.Windows.Quests;
using GameGUI.Windows.Sites;
using GameGUI.Windows.Tournament;
using Platform;
using UnityEngine;
using UnityEngine.UI;
using Common;
using GameGUI.Windows.HeroCollection;
using GameGUI.Windows.HeroTask;
using GameGUI.Windows.Profile;
using GameGUI.Windows.VIPStatus;

namespace GameGUI.Panels.Transition
{
	public class TransitionPanel : GUIView
	{
		/// <summary>
		/// Folder name passed to GUIConstant.spritePathResources; icons are then matched by sprite
		/// name, either the button name or "parent_child" for sub-buttons.
		/// </summary>
		private const string IconsPath = "transition_panel_icons";
		private const string FillCircleName = "FillCircle";
		private const string BackCircleName = "BackCircle";

		[Header("Prefabs")]
		[SerializeField] private TransitionButton _buttonPrefab;
		[SerializeField] private TransitionSubbutton _subButtonPrefab;
		[SerializeField] private GameObject _fillPrefab;
		[Header("Subbuttons panel")]
		[SerializeField] private VerticalLayoutGroup _subPanel;

		/// <summary>
		/// White at 80% alpha and black at 65% alpha; these are public static and mutable, and
		/// nothing in this class reads them.
		/// </summary>
		public static Color ActiveColor = new Color(1.0f, 1.0f,1.0f, 0.8f);
		public static Color InactiveColor = new Color(0, 0, 0, 0.65f);

		private readonly LazyInjection<ITimer> _timer = new LazyInjection<ITimer>();
		private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		private readonly LazyInjection<IGUIAnimation> _guiAnimation = new LazyInjection<IGUIAnimation>();
		private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
		private readonly LazyInjection<IGUIManager> guiManager = new LazyInjection<IGUIManager>();

		private TabButton _activeTab;
		private Sprite[] _buttonIcons;
		/// <summary>
		/// Maps each gating flag to the view it locks. It stays null when no button has a lock,
		/// which is why Awake checks it before subscribing. Because it is filled with Add, each
		/// flag may gate only one view.
		/// </summary>
		private Dictionary<GlobalFlags, ILockableView> _lockedByFlag;
		/// <summary>
		/// Set by the "one_element_interactive_lock" event; while it is true, Update does not close
		/// the sub-panel on outside clicks.
		/// </summary>
		private bool _isOneElementInteractiveLock;

		protected override void Awake()
		{
			base.Awake();

			// Must run before the create calls, since each of them looks up its icon in this
			// array.
			_buttonIcons = Resources.LoadAll<Sprite>(GUIConstant.spritePathResources(IconsPath));

			createCollectionButton();
			createPvpPanel();
			createQuestPanel();
			createClanPanel();
			createExtrasPanel();
			createShopButton();
			// Runs after creation so the inactive prefabs and the closed sub-panel are the
			// starting state; the created copies are activated individually in
			// setSpriteAndNotifications.
			provingDisable();

			_eventDispatcher.instance.addEventListener("one_element_interactive_lock", oneElementInteractiveEvent);
			_eventDispatcher.instance.addEventListener("person_status_chan_change", updateClanPanel);

			if (_lockedByFlag != null)
			{
				_eventDispatcher.instance.addEventListener("global_flags_changed", onGlobalFlagsUpdated);
				// Applied once right away so buttons whose flags are already cleared unlock
				// without waiting for the first event.
				onGlobalFlagsUpdated();
			}
		}

		private void Update()
		{
			if (_isOneElementInteractiveLock)
			{
				return;
			}

			// A left click that lands outside both this bar and the open sub-panel closes the
			// sub-panel with the fade animation; clicks on either rectangle leave it open.
			if (_subPanel.gameObject.activeSelf && Input.GetMouseButtonDown(0) &&
			    !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition, gameObject.findRoot<Canvas>().worldCamera) &&
			    !RectTransformUtility.RectangleContainsScreenPoint(_subPanel.GetComponent<RectTransform>(), Input.mousePosition, gameObject.findRoot<Canvas>().worldCamera))
			{
				hideSubpanel();
			}
		}

		protected override void OnDestroy()
		{
			// Removal is unconditional even though Awake may not have added this listener.
			_eventDispatcher.instance.removeEventListener("global_flags_changed", onGlobalFlagsUpdated);
			_eventDispatcher.instance.removeEventListener("one_element_interactive_lock", oneElementInteractiveEvent);
			_eventDispatcher.instance.removeEventListener("person_status_chan_change", updateClanPanel);
			base.OnDestroy();
		}

		private void createCollectionButton()
		{
			createButton("collection", () =>
			{
				IoCUtility.instantiateWithDependencies<HeroCollectionPresenter>(TheGame.ioc);
			}, new[] { NotificationType.HeroNew, NotificationType.HeroUnlock, NotificationType.HeroUpgrade, NotificationType.MercsNew }, GlobalFlags.collections_lock);
		}

		private void createPvpPanel()
		{
			var parentName = "pvp";
			var buttonNotifies = new[] { NotificationType.PvPBuildingNew, NotificationType.PvPBuildingReward, NotificationType.PvPBuildingToCapture };
			// Notifications tied to the tournaments lock are shown on the tournaments sub-button
			// and are also merged with the site notifications so the pvp tab shows a badge for
			// either.
			var buttonNotifiesLocked = NotificationUtils.NotificationLock[GlobalFlags.pvp_tournaments_lock].ToArray();
			var buttonLocksNotifies = new List<NotificationType>();
			buttonLocksNotifies.AddRange(buttonNotifies);
			buttonLocksNotifies.AddRange(buttonNotifiesLocked);

			var sitesButton = createSubbutton("sites", parentName, () =>
			{
				Core.IoCHelper.instantiate<SitesPresenter>();
			}, buttonNotifies);
			var tournamentButton = createSubbutton("tournaments", parentName, () =>
			{
				Core.IoCHelper.instantiate<TournamentPresenter>();
			}, buttonNotifiesLocked, GlobalFlags.pvp_tournaments_lock);
			var defendersButton = createSubbutton("defenders", parentName, () =>
			{
				guiManager.instance.openScreen<DefendersScreen>();
			}, null, GlobalFlags.defenders_screen_lock);
			var clanLadderButton = createSubbutton("clan_ladder", parentName, () => { Core.IoCHelper.instantiate<LadderPresenter>().openLadder(LadderType.Clan); }, null);
			var playerLadderButton = createSubbutton("players_ladder", parentName, () => { Core.IoCHelper.instantiate<LadderPresenter>().openLadder(LadderType.Player);}, null);

			// The sub-button order here, not the order of creation, decides the order in the
			// sub-panel. A pivot of 0 places the sub-panel on the other side of the tab from the
			// clan and extras panels, which use 1.
			createPanelButton(parentName, buttonLocksNotifies.ToArray(), 0, GlobalFlags.pvp_lock, playerLadderButton, clanLadderButton, sitesButton, tournamentButton, defendersButton);
		}

		private void createQuestPanel()
		{
			var parentName = "quest";
			var questsButton = createSubbutton("quests", parentName, () =>
			{
				Core.IoCHelper.instantiate<QuestsPresenter>();
			},  NotificationUtils.NotificationLock[GlobalFlags.quests_lock].ToArray(), GlobalFlags.quests_lock);
			var achievements = createSubbutton("achievements", parentName, () =>
			{
				Core.IoCHelper.instantiate<AchievementsPresenter>();
			}, NotificationUtils.NotificationLock[GlobalFlags.achievements_lock].ToArray());
			var heroTasks = createSubbutton("hero_tasks", parentName, () =>
			{
				Core.IoCHelper.instantiate<HeroTasksPresenter>();
			}, NotificationUtils.NotificationLock[GlobalFlags.hero_tasks_lock].ToArray(), GlobalFlags.hero_tasks_lock);
			var techTree = createSubbutton("ship", parentName, openTechTreeScene,
				new[] { NotificationType.ShipUpgrade }, GlobalFlags.tech_tree_lock);
			var vipStatus = createSubbutton("vip_collection", parentName, () =>
			{
				IoCUtility.instantiateWithDependencies<VIPStatusInfoPresenter>(TheGame.ioc, GOVIPStatusType.Collection, "vip_collection");
			}, null);
			var vipPayment = createSubbutton("vip_payments", parentName, () =>
			{
				IoCUtility.instantiateWithDependencies<VIPStatusInfoPresenter>(TheGame.ioc, GOVIPStatusType.Payment, "vip_payments");
			}, null);
			var vipStatuses = new[] { vipStatus, vipPayment, questsButton, achievements, heroTasks, techTree };

			// The quest tab is gated by the achievements flag, while the achievements sub-button
			// itself carries that flag's notifications but no lock.
			createPanelButton(parentName, new[] { NotificationType.QuestNew, NotificationType.QuestFinished, NotificationType.AchievementFinished, NotificationType.HeroTaskNew, NotificationType.HeroTaskClaim, NotificationType.ShipUpgrade }, 0, GlobalFlags.achievements_lock, vipStatuses);
		}

		private void createClanPanel()
		{
			var parentName = "clan";
			var league = createSubbutton("league", parentName, () =>
			{
				Core.IoCHelper.instantiate<LeaguePresenter>();
			}, new[] { NotificationType.ClanLeagueEndSeason }, null, () => !string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			var clanSearch = createSubbutton("clan_search", parentName, () =>
			{
				Core.IoCHelper.instantiate<ClanListPresenter>();
			}, null);
			var clanCreate = createSubbutton("clan_create", parentName, () =>
			{
				Core.IoCHelper.instantiate<CreateClanPresenter>();
			}, null, null, () => string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			var clanMine = createSubbutton("clan", parentName, () =>
			{
				var presenter = Core.IoCHelper.instantiate<ClanPresenter>();
				presenter.showClan();
			}, new[] { NotificationType.ClanJoin, NotificationType.ClanInvite}, null, () => !string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			var clanInvitations = createSubbutton("clan_invites", parentName, () =>
			{
				Core.IoCHelper.instantiate<ClanInvitesPresenter>(); 
			}, new[] { NotificationType.ClanInvite }, null, () => string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			var clanEvents = createSubbutton("clan_quests", parentName, () =>
			{
				var presenter = Core.IoCHelper.instantiate<ClanQuestPresenter>();
				presenter.init();
			}, new[] { NotificationType.ClanEvent }, null, () => !string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			var clanBoss = createSubbutton("clan_boss", parentName, () =>
			{
				Core.IoCHelper.instantiate<BossListPresenter>();
			}, new[] { NotificationType.ClanBossStart, NotificationType.ClanBossFinished }, null, () => !string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			var clanShop = createSubbutton("clan_shop", parentName, () =>
			{
				Core.IoCHelper.instantiate<ClanShopPresenter>();
			}, new[] { NotificationType.ClanShop }, null, () => !string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			var clanStash = createSubbutton("stash", parentName, () =>
			{
				Core.IoCHelper.instantiate<ClanStashPresenter>();
			}, new[] { NotificationType.ClanStash }, null, () => !string.IsNullOrEmpty(_playerState.instance.state.clan.id));
			createPanelButton(parentName, new[] { NotificationType.ClanJoin, NotificationType.ClanBossStart, NotificationType.ClanBossFinished, NotificationType.ClanEvent, NotificationType.ClanInvite, NotificationType.ClanShop, NotificationType.ClanStash, NotificationType.ClanLeagueEndSeason }, 1, GlobalFlags.clan_lock, clanMine, league, clanSearch, clanShop, clanEvents, clanBoss, clanInvitations, clanCreate, clanStash);
		}

		private void createExtrasPanel()
		{
			var parentName = "extras";
			var profile = createSubbutton("profile", parentName, () =>
			{
				IoCUtility.instantiateWithDependencies<ProfilePresenter>(TheGame.ioc, _playerState.instance.id);
			}, null);
			var setting = createSubbutton("settings", parentName, () =>
			{
				IoCUtility.instantiateWithDependencies<SettingsWindowPresenter>(TheGame.ioc);
			}, null);
			var helpshift = createSubbutton("helpshift", parentName, () =>
			{
				HelpshiftHelper.showFAQ();
			}, null);
			// Helpshift badges use the no-count variant, on both the sub-button and its tab,
			// because the tab itself receives null notifications.
			helpshift.gameObject.notifyMeAboutNoCount(new[] { NotificationType.SocialHelpshift });
			var trigger = createPanelButton(parentName, null, 1, null, profile, setting, helpshift);
			trigger.gameObject.notifyMeAboutNoCount(new[] { NotificationType.SocialHelpshift });
			// Called only after both views above are subscribed to SocialHelpshift.
			HelpshiftInitialization.updateNotificationCount();
		}

		private void createShopButton()
		{
			createButton("shop", StoreHelper.showAnyCategoryStore,
				new[] { NotificationType.ShopFreeBooster, NotificationType.ShopCashBack, NotificationType.ShopSubscription }, GlobalFlags.shop_lock);
		}

		public override void show()
		{
			base.show();
			// Other UI listens for "otherui_refreshed", so it is raised on every show and hide of
			// the bar.
			interfaceRefreshed();
		}

		public override void hide()
		{
			base.hide();
			interfaceRefreshed();
		}

		private TransitionButton createButton(string buttonName, Action onClick, NotificationType[] notifications, GlobalFlags? lockedBy = null)
		{
			var button = _buttonPrefab.dupe();
			// Appending to the delegate makes the button's own action run first and then closes
			// any open sub-panel without animation.
			onClick += hideSubpanelImmediate;
			button.initAsButton(buttonName, onClick);
			setSpriteAndNotifications(button.gameObject, buttonName, _buttonIcons.find(icon => icon.name == buttonName), notifications, lockedBy);
			return button;
		}

		/// <summary>
		/// Tab buttons get no click action of their own. Their click toggles the shared sub-panel
		/// with the given sub-buttons and pivot, captured in the closure.
		/// </summary>
		private Button createPanelButton(string buttonName, NotificationType[] notifications, float subPanelPivot, GlobalFlags? lockedBy = null, params Button[] subButtons)
		{
			var button = _buttonPrefab.dupe();
			setSpriteAndNotifications(button.gameObject, buttonName, _buttonIcons.find(icon => icon.name == buttonName), notifications, lockedBy);
			button.initAsTab(buttonName, () =>
			{
				showSubpanel(button.GetComponent<TabButton>(), subButtons, subPanelPivot);
			});
			return button.button;
		}

		private Button createSubbutton(string buttonName, string parentName, Action onClick, NotificationType[] notifications, GlobalFlags? lockedBy = null, Func<bool> isShown = null)
		{
			var button = _subButtonPrefab.dupe();
			// Sub-button icons are looked up as "parent_child", for example "clan_stash" for the
			// stash button of the clan tab. A missing icon gives null, and the prefab image is
			// left as it is.
			setSpriteAndNotifications(button.gameObject, buttonName, _buttonIcons.find(icon => icon.name == $"{parentName}_{buttonName}"), notifications, lockedBy);
			onClick += hideSubpanelImmediate;
			button.init(buttonName, onClick, isShown:isShown);

			return button.button;
		}

		private void setSpriteAndNotifications(GameObject button, string buttonName, Sprite sprite = null, NotificationType[] notifications = null, GlobalFlags? lockedBy = null)
		{
			button.name = buttonName;

			if (sprite != null)
			{
				button.gameObject.findChildRecursive<Image>("Icon").sprite = sprite;
			}

			button.notifyMeAbout(notifications);

			// A gated view starts locked with reason Requirement and remembers its flag. It is
			// unlocked only through onGlobalFlagsUpdated.
			if (lockedBy != null)
			{
				var lockableButton = button.GetComponent<ILockableView>();
				_lockedByFlag = _lockedByFlag ?? new Dictionary<GlobalFlags, ILockableView>();
				_lockedByFlag.Add(lockedBy.Value, lockableButton);
				lockableButton.lockMe(null, LockReason.Requirement);
				lockableButton.locker.lockingFlag = lockedBy;
			}

			button.gameObject.SetActive(true);
		}

		private void createFill(ref GameObject fillGOLink, Transform button, float fillValue)
		{
			fillGOLink = _fillPrefab.dupe();
			fillGOLink.transform.SetParent(button);
			fillGOLink.transform.localScale = Vector3.one;
			fillGOLink.transform.localPosition = Vector3.one;
			fillGOLink.gameObject.SetActive(true);

			var fill = fillGOLink.findChild<Image>(FillCircleName);
			var fillBack = fillGOLink.findChild<Image>(BackCircleName);
			fill.fillAmount = fillValue;
			// The background circle covers the remainder, so a fill of 0.3 leaves 0.7 for the back
			// and the two always add up to 1.
			fillBack.fillAmount = 1 - fillValue;
			var colors = GUIConstant.colorBlockContent();
			var tranButton = button.GetComponent<ButtonExtended>();
			tranButton.addTargetGraphic(fill, colors);
			tranButton.addTargetGraphic(fillBack, colors);
		}

		private void createFillTimer(ref GameObject fillGOLink, Transform button, Func<float> getFillValue)
		{
			fillGOLink = _fillPrefab.dupe();
			fillGOLink.transform.SetParent(button.transform);
			fillGOLink.transform.localScale = Vector3.one;
			fillGOLink.transform.localPosition = Vector3.one;
			fillGOLink.gameObject.SetActive(true);

			var fill = fillGOLink.findChild<Image>(FillCircleName);
			var fillBack = fillGOLink.findChild<Image>(BackCircleName);
			// Passing true means the front circle shows the value directly and fills clockwise,
			// while the back fills the other way.
			initFill(getFillValue, fillGOLink, fill, fillBack, true);
			var colors = GUIConstant.colorBlockContent();
			var tranButton = button.GetComponent<ButtonExtended>();
			tranButton.addTargetGraphic(fill, colors);
			tranButton.addTargetGraphic(fillBack, colors);
		}

		private void initFill(Func<float> getFillValue, GameObject fillGO, Image fill, Image fillBack, bool gainingOrLosing)
		{
			fill.fillClockwise = gainingOrLosing;
			fillBack.fillClockwise = !fill.fillClockwise;
			// Each tick re-reads the value. If the fill object has been destroyed, or the value
			// has reached zero or below, the timer task is stopped. With gainingOrLosing false and
			// a value of 0.25, the front shows 0.75 and the back 0.25.
			Action<ITimerTask> cycle = task =>
			{
				var fillValue = getFillValue();

				if (fillGO == null)
				{
					task.stop();
					return;
				}

				fill.fillAmount = gainingOrLosing ? fillValue : 1 - fillValue;
				fillBack.fillAmount = 1 - fill.fillAmount;

				if (fillValue <= 0)
				{
					task.stop();
				}
			};

			var timerTask = _timer.instance.create(1000, true, cycle);
			// The first update is run by hand so the circles are correct at once, instead of only
			// after the timer's first 1000 interval.
			cycle(timerTask);
		}

		private void clearSubButtonPanel()
		{
			// Walks the children backwards because both re-parenting and Destroy take children out
			// of this list, which would shift the indices of a forward loop.
			for (var i = _subPanel.transform.childCount - 1; i >= 0; i--)
			{
				var item = _subPanel.transform.GetChild(i);

				// The sub-button prefab lives under the sub-panel and must stay there.
				if (item == _subButtonPrefab.transform)
				{
					continue;
				}

				if (item.GetComponent<Button>() == null)
				{
					// Destroy is deferred to the end of the frame, so the object is also
					// deactivated to hide it right away.
					item.gameObject.SetActive(false);
					Destroy(item.gameObject);
					continue;
				}

				item.gameObject.SetActive(false);
				item.transform.SetParent(transform); //Чтоб кнопка всегда была активной
			}
		}

		private void refillSubButtonPanel(Button[] subButtons)
		{
			clearSubButtonPanel();
			// Row striping alternates only over shown buttons. For a player without a clan,
			// search, invites and create are listed as odd, even, odd, and the hidden clan buttons
			// do not break the pattern.
			var even = false;

			for (var i = 0; i < subButtons.Length; i++)
			{
				var current = subButtons[i];
				var transitionSubbutton = current.GetComponent<TransitionSubbutton>();

				if (!transitionSubbutton.isShown())
				{
					continue;
				}

				transitionSubbutton.changeButtonEven(even);
				even = !even;
				current.transform.SetParent(_subPanel.transform);
				current.gameObject.SetActive(true);
			}
		}

		private void showSubpanel(TabButton tabButton, Button[] subButtons, float pivot)
		{
			// The previous tab is deselected before the comparison, so clicking the open tab again
			// ends up fully deselected and closed.
			if (_activeTab != null)
			{
				_activeTab.GetComponent<TransitionButtonColor>().swapColorToActive(false);
				_activeTab.isSelected = false;
			}

			if (_activeTab == tabButton)
			{
				hideSubpanel();
				return;
			}

			// A different tab becomes active and its buttons replace the old ones. Any pending
			// fade-out from hideSubpanel is overridden by this fade-in.
			_activeTab = tabButton;
			_activeTab.GetComponent<TransitionButtonColor>().swapColorToActive(true);
			_activeTab.isSelected = true;

			refillSubButtonPanel(subButtons);

			_guiAnimation.instance.fadeObject(new FaderSettings
			{
				target = _subPanel.gameObject,
				time = 0.15f,
				isFadeIn = true
			});

			interfaceRefreshed();

			var subT = _subPanel.GetComponent<RectTransform>();
			var buttonT = _activeTab.GetComponent<RectTransform>();
			var v2 = subT.anchoredPosition;
			var halfSubButtonWidth = subT.sizeDelta.x / 2;
			var halfTabWidth = buttonT.sizeDelta.x / 2;

			// Shifts the sub-panel horizontally relative to the tab by the difference of their
			// half widths. With a tab at x 100 and 80 wide, and a sub-panel 300 wide, a positive
			// pivot gives 100 − 150 + 40 = −10 and a pivot of 0 gives 100 + 150 − 40 = 210.
			if (pivot > 0)
			{
				v2.x = buttonT.anchoredPosition.x - halfSubButtonWidth + halfTabWidth;
			}
			else
			{
				v2.x = buttonT.anchoredPosition.x + halfSubButtonWidth - halfTabWidth;
			}

			subT.anchoredPosition = v2;
		}

		/// <summary>
		/// Used after any button action and on clan status loss. It closes the panel in the same
		/// frame, without a fade.
		/// </summary>
		private void hideSubpanelImmediate()
		{
			if (_activeTab == null)
			{
				return;
			}

			_subPanel.gameObject.SetActive(false);
			_activeTab.GetComponent<TransitionButtonColor>().swapColorToActive(false);
			_activeTab.isSelected = false;
			_activeTab = null;
			interfaceRefreshed();
		}

		private void hideSubpanel()
		{
			if (_activeTab == null)
			{
				return;
			}

			// The tab state is cleared at once, so a new tab can open during the 0.1 second fade.
			// The panel is deactivated and the refresh raised only when the fade completes.
			_guiAnimation.instance.fadeObject(new FaderSettings
			{
				target = _subPanel.gameObject,
				time = 0.1f,
				isFadeIn = false,
				onComplete = () =>
				{
					_subPanel.gameObject.SetActive(false);
					interfaceRefreshed();
				}
			});
			_activeTab.GetComponent<TransitionButtonColor>().swapColorToActive(false);
			_activeTab.isSelected = false;
			_activeTab = null;
		}

		private void openTechTreeScene()
		{
			TechTreeScreen.openPlayerShip();
		}

		private void provingDisable()
		{
			_buttonPrefab.gameObject.SetActive(false);
			_subButtonPrefab.gameObject.SetActive(false);
			_subPanel.gameObject.SetActive(false);
			_fillPrefab.gameObject.SetActive(false);
		}

		private void interfaceRefreshed()
		{
			_eventDispatcher.instance.executeEvent("otherui_refreshed", string.Empty);
		}

		private void oneElementInteractiveEvent(object value)
		{
			// The event payload must be a bool; it is unboxed directly.
			_isOneElementInteractiveLock = (bool) value;
		}

		private void updateClanPanel(object value)
		{
			// Only a false payload closes the sub-panel, so clan buttons listed for the old status
			// are not left on screen.
			if((bool)value != true)
			{
				hideSubpanelImmediate();
			}
		}


		private void onGlobalFlagsUpdated(object dummy = null)
		{
			var player = _playerState.instance.state;

			GlobalFlags? flag;
			// Removing a key while a foreach is enumerating the dictionary is not allowed, so each
			// pass finds one flag that reads false, unlocks it, removes it and scans again. With
			// two such flags this takes three passes, and the last pass finds nothing and ends the
			// loop.
			do
			{
				flag = null;

				foreach (var lockedByFlag in _lockedByFlag)
				{
					var currentFlag = lockedByFlag.Key;

					// A flag that reads false counts as cleared and releases its view; flags that
					// still read true stay locked for later updates.
					if (!player.getGlobalFlag(currentFlag))
					{
						flag = currentFlag;
						break;
					}
				}

				if (flag != null)
				{
					_lockedByFlag[flag.Value].unlockMe();
					_lockedByFlag.Remove(flag.Value);
				 }
			} while (flag != null) ;
		}
	}
}
