/*
 * Runs the top status bar: the avatar with its ladder decoration and VIP badge, the nickname, the
 * level and experience slider, the currency and offers areas, and a back button. Start subscribes
 * to screen, cutscene, profile, quest and experience events, and OnDestroy removes those
 * subscriptions only if Start ran. The visibility properties let other screens toggle parts of the
 * bar. Experience updates go through setPlayerExp, which converts an experience total into the
 * current level's slider range. The free booster icon is created on first need and then reused.
 */
using Core;
using Data.GameObjects;
using Data.Settings;
using Facebook.Unity;
using GameGUI.Animations;
using GameGUI.Notification;
using GameGUI.Other;
using GameGUI.Sorting;
using GameGUI.Windows;
using GameGUI.Windows.Profile;
using Game;
using Game.Auxiliary;
using Game.Quest;
using Server.Auxiliary;
using Platform;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	public class StatsPanel : GUIView, IPrioritizedSorting
	{
		public static StatsPanel instance { get { return GUICanvasGlobalContainer.instance.statsPanel; } }

		[SerializeField] GameObject _profile;
		[SerializeField] Button _profileButton;
		[SerializeField] Button _experienceButton;
		[SerializeField] Image _avatar;
		[SerializeField] Image _decorAvatar;
		[SerializeField] Text _nickName;
		[SerializeField] Slider playerExpFill;
		[SerializeField] Currency _currencyLayout;
		[SerializeField] Transform _offersLayout;
		[SerializeField] Text _levelText;
		[SerializeField] Button backButton;

		ProfileViewVIPStatus _vipStatus;
		FreeBoosterIcon _freeBoosterIcon;

		readonly LazyInjection<IQuestsModel> _questsModel = new LazyInjection<IQuestsModel>();
		readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		readonly LazyInjection<IProfileModel> _profileModel = new LazyInjection<IProfileModel>();
		readonly LazyInjection<IGUIAnimation> _guiAnimation = new LazyInjection<IGUIAnimation>();
		readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
		readonly LazyInjection<IRecompenseAccruer> _recompenseAccruer = new LazyInjection<IRecompenseAccruer>();
		readonly LazyInjection<IGameSettings> _gameSettings = new LazyInjection<IGameSettings>();
		readonly LazyInjection<IGameModel> _gameModel = new LazyInjection<IGameModel>();

		/// <summary>
		/// Set in Start. OnDestroy checks it so it never removes handlers that were never added.
		/// </summary>
		bool _started = false;

		#region IPrioritizedSorting
		public SortingPriority sorting
		{
			get
			{
				return SortingPriority.Highest;
			}
		}
		#endregion

		public bool profileVisible
		{
			get
			{
				return _profile.activeSelf;
			}

			set
			{
				_profile.SetActive(value);
			}
		}

		public bool globalmapVisible
		{
			get
			{
				return backButton.gameObject.activeSelf;
			}

			set
			{
				backButton.gameObject.SetActive(value);
			}
		}

		public bool currencyVisible
		{
			get
			{
				return _currencyLayout.gameObject.activeSelf;
			}
			set
			{
				_currencyLayout.gameObject.SetActive(value);
			}
		}

		public bool offersVisible
		{
			set
			{
				_offersLayout.gameObject.SetActive(value);
			}
		}

		public Transform currency
		{
			get
			{
				return _currencyLayout.transform;
			}
		}

		public Transform offers
		{
			get
			{
				return _offersLayout;
			}
		}

		int maxLevel
		{
			get
			{
				return _gameModel.instance.levelsSettings.maxLevel;
			}
		}

		protected override void Start()
		{
			base.Start();

			_started = true;

			NotificationUtils.notifyMeAbout(backButton.gameObject, NotificationType.RegionNew, NotificationType.Weekly);

			backButton.onClick.AddListener(onBackButton);
			guiManager.instance.onAfterScreenOpened += checkTopFlagAndAvatarButton;

			// Once the player state is initialised, the bar starts at the state's experience minus
			// experience still pending from rewards. Later onExperienceChanged calls raise it from
			// there.
			if (_playerState.instance.inited)
			{
				setPlayerExp(_playerState.instance.state.exp - _recompenseAccruer.instance.totalPending.exp);
			}
			else
			{
				setPlayerExp(_playerState.instance.state.exp);
			}

			_eventDispatcher.instance.addEventListener("sequence_start", cutsceneStarted);
			_eventDispatcher.instance.addEventListener("sequences_end", cutsceneEnded);
			_eventDispatcher.instance.addEventListener("profile_update", profileUpdated);
			_recompenseAccruer.instance.onExperienceChanged += onPlayerExpUpdated;

			_questsModel.instance.onQuestsChanged += updateFreeBooster;
			_profileModel.instance.onProfileUpdated += updateProfile;

			_profileButton.onClick.AddListener(() =>
			{
				string playerId = TheGame.ioc.getClass<IPlayerState>().id;
				IoCUtility.instantiateWithDependencies<GameGUI.Windows.Profile.ProfilePresenter>(TheGame.ioc, playerId);
			});

			// The tooltip shows progress inside the current level. For example, if the level spans
			// 100 to 250 and the slider holds 180, it shows 80 of 150; at or above maxLevel the
			// total reads "MAX".
			_experienceButton.onClick.AddListener(() =>
			{
				long playerExp = (long)playerExpFill.value;
				int level;
				long minValue, maxValue;
				GOUtils.calculatePlayerLevel(playerExp, maxLevel, out level, out minValue, out maxValue);
				maxValue -= minValue;
				long localExp = playerExp - minValue;

				Tooltip.Settings settings = new Tooltip.Settings(_profileButton.gameObject, "profile_experience", null, level, localExp, level >= maxLevel ? "MAX" : maxValue.ToString());
				Tooltip tooltip = guiLoader.instance.loadPanel<Tooltip>(_profileButton.transform);
				tooltip.show(settings);
			});

			// Fills the avatar, nickname and free booster icon at once, without waiting for the
			// first change event.
			updateProfile();
			updateFreeBooster();
		}

		void OnRenderObject()
		{
			_nickName.CutTextWidth(0);
		}

		protected override void OnDestroy()
		{
			if (!_started)
				return;

			guiManager.instance.onAfterScreenOpened -= checkTopFlagAndAvatarButton;

			_eventDispatcher.instance.removeEventListener("sequence_start", cutsceneStarted);
			_eventDispatcher.instance.removeEventListener("sequences_end", cutsceneEnded);
			_eventDispatcher.instance.removeEventListener("profile_update", profileUpdated);
			_recompenseAccruer.instance.onExperienceChanged -= onPlayerExpUpdated;

			_questsModel.instance.onQuestsChanged -= updateFreeBooster;
			if (_profileModel.safeInstance != null)
				_profileModel.safeInstance.onProfileUpdated -= updateProfile;

			base.OnDestroy();
		}

		/// <summary>
		/// If the global map is showing, this opens the settings window. Otherwise it goes back one
		/// screen when there is history, and with a stack of one or less it opens the global map.
		/// </summary>
		public override void onBackButton()
		{
			base.onBackButton();

			if (guiManager.instance.currentScreen.name == "GlobalMapScreen")
			{
				IoCUtility.instantiateWithDependencies<SettingsWindowPresenter>(TheGame.ioc);
			}
			else if (guiManager.instance.screenStackSize > 1)
			{
				guiManager.instance.openPreviousScreen();
			}
			else
			{
				guiManager.instance.openScreen("GlobalMapScreen", string.Empty, false);
			}
		}

		/// <summary>
		/// When the slider is hidden in the hierarchy, or the new total is at max level, the value
		/// jumps straight to the target. Otherwise an animated count runs from before to after,
		/// calling setPlayerExp on each step, and fires the slider's Animator trigger.
		/// </summary>
		void onPlayerExpUpdated(long before, long after)
		{
			if (!playerExpFill.gameObject.activeInHierarchy)
			{
				setPlayerExp(after);
				return;
			}

			int level;
			long from, to;
			GOUtils.calculatePlayerLevel(after, maxLevel, out level, out from, out to);
			if (level >= maxLevel)
			{
				setPlayerExp(after);
				return;
			}

			var settings = new NumberAdditionSettings
			{
				target = playerExpFill.gameObject,
				from = before,
				to = after,
				time = GUIConstant.animationDuration((before - after) / (from - to)),
				onChange = setPlayerExp
			};
			_guiAnimation.instance.changeNumber(settings);

			playerExpFill.GetComponent<Animator>().SetTrigger("ExperienceChanged");
		}

		/// <summary>
		/// Resets the slider bounds to the level containing the given total on every call, so a
		/// count that crosses a level boundary shows the new level's range. At max level the fill
		/// is pinned to the top of the range.
		/// </summary>
		void setPlayerExp(float current)
		{
			int level;
			long from, to;
			GOUtils.calculatePlayerLevel((long)current, maxLevel, out level, out from, out to);
			_levelText.text = level.ToString();
			playerExpFill.minValue = from;
			playerExpFill.maxValue = to;
			playerExpFill.value = level >= maxLevel ? to : current;
		}

		/// <summary>
		/// A null or empty id, or the local player's id, refreshes the view. Any other player's id
		/// is ignored.
		/// </summary>
		void profileUpdated(object obj)
		{
			string playerId = obj as string;
			if (!string.IsNullOrEmpty(playerId) && playerId != _playerState.instance.id)
				return; //other player

			updateProfile();
		}

		void updateProfile()
		{
			ProfileBase playerProfile = _playerState.instance.profile;

			string playerImageId = _profileModel.instance.avatarIdToImageId(playerProfile.avatar);
			// The avatar sprite is replaced only when its name differs from the resolved image id,
			// so repeated updates with the same avatar skip the lookup.
			if (_avatar.sprite == null || _avatar.sprite.name != playerImageId)
			{
				_avatar.sprite = GUIConstant.getAvatar(playerImageId);
			}

			_nickName.text = playerProfile.name;

			IUsersLibrary data = TheGame.ioc.getClass<IUsersLibrary>();
			var ladder = data.users.ladders.user_ladder;
			// The player's index in the user ladder picks the decoration sprite. A player who is
			// not on the ladder gets no decoration.
			if (ladder.Any(x => x == _playerState.instance.id))
			{
				int place = ladder.IndexOf(_playerState.instance.id);
				_decorAvatar.sprite = GUIConstant.getAvatarDecor(place);
				_decorAvatar.gameObject.SetActive(true);
			}
			else
			{
				_decorAvatar.gameObject.SetActive(false);
			}

			// The VIP badge is loaded under the avatar once and reused. Its update gets the
			// collection and payments levels, or null when the state has no VIP status.
			if (_vipStatus == null)
			{
				_vipStatus = ProfileViewVIPStatus.load(_avatar.transform);
			}

			var state = _playerState.instance.state;
			int[] levels = state.vip_status != null ? new[] { state.vip_status.collection, state.vip_status.payments } : null;
			_vipStatus.update(levels);

		}

		/// <summary>
		/// Called after every screen opens and when a cutscene ends. It shows or hides the whole
		/// panel by the top_panel global flag, and enables the profile button only when the current
		/// screen exists and allows it.
		/// </summary>
		void checkTopFlagAndAvatarButton()
		{
			bool topFlag = GOPlayerExtension.getGlobalFlag(_playerState.instance.state, GlobalFlags.top_panel);
			gameObject.SetActive(topFlag);
			IGUIScreen screen = guiManager.instance.currentScreen;
			_profileButton.interactable = screen != null && screen.isProfileButtonAvalible;

			if (_freeBoosterIcon != null)
			{
				_freeBoosterIcon.canCooldown = true;
			}
		}

		void cutsceneStarted(object cutsceneName)
		{
			gameObject.SetActive(false);
		}

		void cutsceneEnded(object cutsceneName)
		{
			checkTopFlagAndAvatarButton();
		}

		/// <summary>
		/// A current "quest_free_reward" quest shows the icon as ready, and one on cooldown shows
		/// its timer. With neither, an already created icon is hidden.
		/// </summary>
		void updateFreeBooster()
		{
			if (_playerState.instance.state.quests.current.ContainsKey("quest_free_reward"))
			{
				var freeBoosterView = loadFreeBoosterIconNotExists();
				freeBoosterView.showReady();
				return;
			}

			GOPlayerCooldownQuest cQuest;
			if (_playerState.instance.state.quests.on_cooldown.TryGetValue("quest_free_reward", out cQuest))
			{
				var freeBoosterView = loadFreeBoosterIconNotExists();
				freeBoosterView.showCooldown(cQuest.cooldown_duration, cQuest.cooldown_at);
				return;
			}

			if (_freeBoosterIcon != null)
				_freeBoosterIcon.gameObject.SetActive(false);
		}

		/// <summary>
		/// Creates the icon only once, as the last child of the offers area. The click handlers are
		/// attached at that moment, so repeated calls never stack duplicate handlers.
		/// </summary>
		FreeBoosterIcon loadFreeBoosterIconNotExists()
		{
			if (_freeBoosterIcon == null)
			{
				_freeBoosterIcon = guiLoader.instance.loadWidget<FreeBoosterIcon>(global::Game.SceneObjects.StatsPanel.instance.offers, false);
				_freeBoosterIcon.transform.SetAsLastSibling();
				_freeBoosterIcon.onCooldownClick += () =>
				{
					var settings = new Tooltip.Settings(_freeBoosterIcon.gameObject, "free_currency_booster_timer");
					settings.duration = _freeBoosterIcon.timeLeft;
					Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(_freeBoosterIcon.transform);
					tooltip.show(settings);
				};
				_freeBoosterIcon.onClaimClick += () =>
				{
					_questsModel.instance.onClaim("quest_free_reward", null, null);
				};
			}
			return _freeBoosterIcon;
		}
	}
}
