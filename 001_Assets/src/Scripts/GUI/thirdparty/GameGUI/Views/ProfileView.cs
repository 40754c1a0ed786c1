/*
 * Shows one player's avatar, nickname, clan tag, online status, lock state, ladder decoration, VIP
 * ribbons and power, all filled from ProfileViewData through update. Awake does three things: it
 * wires clicks on the avatar, name and info button to openProfileAction, it subscribes to
 * "profile_update" events, and it starts a repeating re-request of the shown user. Until data
 * arrives, setEmpty shows a placeholder. update records the user id, which the event handlers and
 * the refresh compare against. When the nickname changes, update marks the view as new so that
 * OnRenderObject relayouts the name row and restarts text cutting. OnDestroy removes the scheduler
 * tasks held in fields, unsubscribes, then raises onDestroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using GameGUI.Windows.Profile;
using Platform;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI
{
	public class ProfileView : GUIView
	{
		private const string statusLoc = "dialog/player/status/{0}";
		private const string statusLastTime = "time_ago";
		private const int DottWidth = 40;
		private const int SecToReload = 30;

		[SerializeField]
		private Image _statusIcon;

		[SerializeField]
		private Image _lockedIcon;

		[SerializeField]
		private Text _nickName;

		[SerializeField]
		private Button _infoBtn;

		[SerializeField]
		private Text _clanName;

		[SerializeField]
		private GameObject _empty;

		[SerializeField]
		private TextMeshProUGUI _status;

		[SerializeField]
		private ProfileViewVIPStatus _vipStatus;

		[SerializeField]
		private RectTransform nameEtalonCut;

		[SerializeField]
		private LayoutElement nameEtalonCutLayout;

		[SerializeField]
		private RectTransform clanEtalonCut;

		[SerializeField]
		private LayoutElement clanEtalonCutLayout;

		[SerializeField]
		private HorizontalLayoutGroup nameLayout;

		[SerializeField]
		private TextMeshProUGUI _power;

		/// <summary>
		/// When set, cutText leaves the nickname at full length and only the clan name is trimmed.
		/// </summary>
		[SerializeField]
		private bool _dontCutNickName;

		public string nameProfile = string.Empty;

		public Image decorAvatar;

		public Image avatar;

		public TextMeshProUGUI rank;

		private bool _showFullStatus;

		/// <summary>
		/// Extra amount passed to GUIUtils.CutTextWidth for both the name cut and the clan cut.
		/// </summary>
		public float additionalCut;

		public bool isStatusSync;

		public bool isBattleMatchIcon;

		public ProfileShowSettings profileShowSettings;

		public bool isInteractiveElement = true;

		/// <summary>
		/// Applied to the view's RectTransform by updateWidth; zero or negative keeps the prefab's
		/// width.
		/// </summary>
		public float width = 582.2f;

		private ISchedulerTask _currentUpdateTask;

		private ISchedulerTask _currentCutNameTask;

		private ISchedulerTask _currentCutClanTask;

		private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

		private readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();

		private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();

		private readonly LazyInjection<IUsersLibrary> _usersLibrary = new LazyInjection<IUsersLibrary>();

		/// <summary>
		/// Set by update and cleared again at the end of setEmpty, so it is true only while real
		/// user data is shown; Awake checks it so data supplied before Awake is not replaced by the
		/// placeholder.
		/// </summary>
		private bool _filled;

		private bool _locked;

		private bool _mapIcon;

		private long _userId;

		/// <summary>
		/// Once true, update stops applying data.nickNameColor, keeping colors from updateNickColor
		/// or updateСustomBorder until resetCustomColor.
		/// </summary>
		private bool _customColor;

		/// <summary>
		/// Either this flag or _firstRender makes the next OnRenderObject relayout the name row and
		/// restart the cut loop.
		/// </summary>
		private bool _isNewProfile;

		private string _lastNick;

		private bool _firstRender;

		private ProfileStatus _profileStatusstatus;

		/// <summary>
		/// Background image on the avatar's parent, looked up lazily by updateСustomBorder; VIP
		/// ribbons are placed under it when it is known.
		/// </summary>
		private Image _avatarBackImg;

		private RectTransform _rectTransform;

		/// <summary>
		/// Last status written to the text label; used with last_online to skip repeated offline
		/// updates that carry no time.
		/// </summary>
		private ProfileStatus _currentProfileStatus;
		/// <summary>
		/// Pending-request bookkeeping written by ProfileViewExtension.update, so that a newer
		/// request or the view's destruction can cancel the old callback.
		/// </summary>
		public string waitedUserId { get; set; }

		public Action<GOUserInfoWrapper> waitedAction { get; set; }

		public event Action onProfileClick;

		public event Action onProfileClickFailed;

		public event Action onDestroyed;

		public bool isUserProfile { get; private set; }

		public bool userInfoLoad { get; set; }

		public long userId
		{
			get
			{
				return _userId;
			}
		}

		public ProfileStatus profileStatus
		{
			get
			{
				return _profileStatusstatus;
			}
		}

		/// <summary>
		/// Read from IPlayerState on every access and compared with _userId to detect the local
		/// player's own profile.
		/// </summary>
		public long _selfUserId
		{
			get
			{
				return TheGame.ioc.getClass<IPlayerState>().playerId;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Buttons are added only when isInteractiveElement is set; all three click sources
			// route to openProfileAction.
			if (avatar != null && isInteractiveElement)
			{
				avatar.gameObject.getOrAddComponent<Button>().onClick.AddListener(openProfileAction);
			}
			if (_nickName != null && isInteractiveElement)
			{
				_nickName.gameObject.getOrAddComponent<Button>().onClick.AddListener(openProfileAction);
			}
			if (_infoBtn != null && isInteractiveElement)
			{
				_infoBtn.onClick.AddListener(openProfileAction);
			}
			// The RectTransform must be cached before updateWidth, which writes its sizeDelta.
			if (_rectTransform == null)
			{
				_rectTransform = base.GetComponent<RectTransform>();
			}
			_rectTransform.anchoredPosition = Vector2.zero;
			updateWidth();
			// Both handlers listen to the same event and each filters by the shown user id: one
			// rebuilds the whole view from cached info, the other refreshes only the status.
			_eventDispatcher.instance.addEventListener("profile_update", profileUpdated);
			_eventDispatcher.instance.addEventListener("profile_update", statusUpdated);
			isUserProfile = false;
			_customColor = false;
			userInfoLoad = false;
			_isNewProfile = true;
			_firstRender = true;
			// Clan display follows whether a clan label is assigned, replacing any serialized
			// isShowClan value.
			profileShowSettings.isShowClan = _clanName != null;
			if (!_filled)
			{
				setEmpty();
			}
			scheduleUpdate();
		}

		private void OnRenderObject()
		{
			// Runs once per new nickname; after a render the layout group has sized the text, so
			// the cut logic measures real widths.
			if (_isNewProfile || _firstRender)
			{
				_firstRender = false;
				_isNewProfile = false;
				GUIUtils.updateLayout(nameLayout, true);
				if (_currentCutClanTask != null)
				{
					_scheduler.instance.remove(_currentCutClanTask);
					_currentCutClanTask = null;
				}
				if (_currentCutNameTask != null)
				{
					_scheduler.instance.remove(_currentCutNameTask);
					_currentCutNameTask = null;
				}
				// Starting with cutClanName begins a loop in which cutClanName and cutText each
				// schedule the other with a delay of 1. Trimming is therefore re-applied
				// repeatedly until OnDestroy removes both tasks.
				_currentCutClanTask = _scheduler.instance.schedule(1, delegate
				{
					cutClanName();
				});
			}
		}

		private void cutText()
		{
			if (_nickName != null && !_dontCutNickName)
			{
				GUIUtils.CutTextWidth(_nickName, additionalCut, nameEtalonCut, nameEtalonCutLayout);
			}
			// The previous task is removed first, so at most one clan-cut task is pending from
			// this path.
			if (_currentCutClanTask != null)
			{
				_scheduler.instance.remove(_currentCutClanTask);
			}
			_currentCutClanTask = _scheduler.instance.schedule(1, delegate
			{
				cutClanName();
			});
		}

		private void cutClanName()
		{
			if (profileShowSettings.isShowClan)
			{
				GUIUtils.CutTextWidth(_clanName, additionalCut, clanEtalonCut, clanEtalonCutLayout);
			}
			if (_currentCutNameTask != null)
			{
				_scheduler.instance.remove(_currentCutNameTask);
			}
			_currentCutNameTask = _scheduler.instance.schedule(1, delegate
			{
				cutText();
			});
		}

		private void scheduleUpdate()
		{
			// Re-arms itself after every run, so each view keeps re-requesting its user at a
			// scheduler delay of 30000 for its whole life. The field is overwritten each time, so
			// OnDestroy removes the latest task.
			_currentUpdateTask = _scheduler.instance.schedule(30000, delegate
			{
				if (_userId > 0)
				{
					_usersLibrary.instance.getUsers(true, true, _userId.ToString());
				}
				scheduleUpdate();
			});
		}

		public void setShowFullStatus(bool val)
		{
			_showFullStatus = val;
		}

		protected override void OnDestroy()
		{
			// Tasks are removed before onDestroyed is raised; ProfileViewExtension uses that event
			// to cancel a pending user request.
			_scheduler.instance.remove(_currentUpdateTask);
			_scheduler.instance.remove(_currentCutNameTask);
			_scheduler.instance.remove(_currentCutClanTask);
			base.OnDestroy();
			_eventDispatcher.instance.removeEventListener("profile_update", profileUpdated);
			_eventDispatcher.instance.removeEventListener("profile_update", statusUpdated);
			if (this.onDestroyed != null)
			{
				this.onDestroyed();
			}
		}

		public static ProfileView load(Transform parent)
		{
			return TheGame.ioc.getClass<IGUILoader>().loadWidget<ProfileView>(parent);
		}

		/// <summary>
		/// Makes the avatar's parent container square at avatarSize and lets the caller adjust the
		/// view's own LayoutElement. It also records map-icon mode, which stops update from
		/// applying data colors.
		/// </summary>
		public void init(float avatarSize, Action<LayoutElement> layoutAction = null, bool isMap = false)
		{
			LayoutElement component = avatar.transform.parent.GetComponent<LayoutElement>();
			component.preferredWidth = (component.preferredHeight = avatarSize);
			if (layoutAction != null)
			{
				layoutAction(GetComponent<LayoutElement>());
			}
			_mapIcon = isMap;
		}

		// без размера: аватар остается размера префаба
		public void init()
		{
			_mapIcon = false;
		}

		/// <summary>
		/// Pushes a locked, offline placeholder with id -1 and nickname "..." through the normal
		/// update path, then clears _filled because update set it.
		/// </summary>
		public void setEmpty()
		{
			string avatarId = "ava_missing_1";
			ProfileViewData profileViewData = new ProfileViewData();
			profileViewData.userId = -1L;
			profileViewData.avatar = GUIConstant.getAvatar(avatarId);
			profileViewData.nickName = "...";
			profileViewData.status = ProfileStatus.offline;
			profileViewData.nickNameColor = GUIConstant.settings.profileColors.profileNameColor;
			profileViewData.locked = true;
			profileViewData.rank = ClanMemberRank.none;
			ProfileViewData data = profileViewData;
			update(data);
			_filled = false;
		}

		public void updateWidth()
		{
			if (width > 0f)
			{
				_rectTransform.sizeDelta = new Vector2(width, _rectTransform.sizeDelta.y);
			}
		}

		/// <summary>
		/// Colors the nickname and the avatar's background frame; returns early without setting
		/// _customColor when there is no avatar from which to find the frame.
		/// </summary>
		public void updateСustomBorder(Color color)
		{
			if (_nickName != null)
			{
				_nickName.color = color;
			}
			if (_avatarBackImg == null)
			{
				if (!(avatar != null))
				{
					return;
				}
				_avatarBackImg = avatar.transform.parent.GetComponent<Image>();
			}
			_avatarBackImg.color = color;
			_customColor = true;
		}

		public void updateNickColor(Color col)
		{
			if (_nickName != null)
			{
				_nickName.color = col;
				_customColor = true;
			}
		}

		public void update(ProfileViewData data)
		{
			_filled = true;
			userInfoLoad = true;
			// Name and clan labels are rewritten only when the nickname differs from the last one
			// or is empty. For example, two updates both carrying "Bob" rewrite the labels only
			// the first time, while avatar, status and colors refresh both times.
			_isNewProfile = _lastNick != data.nickName || string.IsNullOrEmpty(data.nickName);
			_lastNick = data.nickName;
			_userId = data.userId;
			_profileStatusstatus = data.status;
			if (avatar != null)
			{
				avatar.sprite = data.avatar;
			}
			if (_isNewProfile)
			{
				if (_nickName != null)
				{
					_nickName.text = data.nickName;
				}
				if (profileShowSettings.isShowClan && _clanName != null)
				{
					if (!string.IsNullOrEmpty(data.clanName) && (data.showClan_tag || profileShowSettings.ignoreUserClanSettings))
					{
						_clanName.gameObject.SetActive(true);
						if (clanEtalonCut != null)
						{
							clanEtalonCut.gameObject.SetActive(true);
						}
						_clanName.text = data.clanName;
					}
					else
					{
						_clanName.gameObject.SetActive(false);
						if (clanEtalonCut != null)
						{
							clanEtalonCut.gameObject.SetActive(false);
						}
					}
				}
				else if (_clanName != null)
				{
					_clanName.gameObject.SetActive(false);
					if (clanEtalonCut != null)
					{
						clanEtalonCut.gameObject.SetActive(false);
					}
				}
				updateLayoutWidth(nameEtalonCutLayout, _nickName);
				updateLayoutWidth(clanEtalonCutLayout, _clanName);
			}
			_locked = data.locked;
			// The local player always shows as online and is flagged as the user's own profile;
			// the status is changed on the passed data object.
			if (data.userId == _selfUserId)
			{
				data.status = ProfileStatus.online;
				isUserProfile = true;
			}
			updateStatus(data.status, data.last_online, _showFullStatus);
			// updateСustomBorder sets _customColor as a side effect, so it is reset afterwards to
			// let the next update apply data colors again.
			if (!_mapIcon && !_customColor && !isBattleMatchIcon)
			{
				if (_nickName != null)
				{
					_nickName.color = data.nickNameColor;
				}
				updateСustomBorder(data.nickNameColor);
				_customColor = false;
			}
			if (_lockedIcon != null)
			{
				_lockedIcon.gameObject.SetActive(_locked);
				if (_empty != null)
				{
					_empty.SetActive(!_locked);
				}
			}
			updateDecor();
			if (data.showVIP)
			{
				// The VIP widget is created on first need, under the avatar background if found
				// and otherwise under the avatar, then reused.
				if (_avatarBackImg != null || avatar != null)
				{
					if (_vipStatus == null)
					{
						_vipStatus = ProfileViewVIPStatus.load((!(_avatarBackImg != null)) ? avatar.transform : _avatarBackImg.transform);
					}
					_vipStatus.update(data.vipStatusLevels);
				}
			}
			else if (_vipStatus != null)
			{
				_vipStatus.hide();
			}
			if (_power != null)
			{
				_power.text = GUIUtils.formatNumber(data.power);
			}
		}

		/// <summary>
		/// Sizes an etalon layout element to the text's preferred width, which
		/// GUIUtils.CutTextWidth later uses as its reference; txt must be assigned whenever layout
		/// is.
		/// </summary>
		private void updateLayoutWidth(LayoutElement layout, Text txt)
		{
			if (layout != null)
			{
				layout.flexibleWidth = 0f;
				layout.preferredWidth = txt.preferredWidth;
				Vector2 sizeDelta = layout.RectTransform().sizeDelta;
				layout.RectTransform().sizeDelta = new Vector2(txt.preferredWidth, sizeDelta.y);
			}
		}

		/// <summary>
		/// Shows the rank label with a localized name and a rank color; none and other values leave
		/// the label visible with empty text.
		/// </summary>
		public void setRank(ClanMemberRank memberRank)
		{
			rank.gameObject.SetActive(true);
			switch (memberRank)
			{
			case ClanMemberRank.clan_leader:
				localization.translate("leader", rank);
				rank.color = GUIConstant.settings.clanColors.LeaderRankColor;
				break;
			case ClanMemberRank.clan_first_assistant:
				localization.translate("first_assistant", rank);
				rank.color = GUIConstant.settings.clanColors.AssistantRankColor;
				break;
			case ClanMemberRank.clan_officer:
				localization.translate("officer", rank);
				rank.color = GUIConstant.DifficultyColors[1];
				break;
			case ClanMemberRank.clan_member:
				localization.translate("member", rank);
				rank.color = GUIConstant.settings.clanColors.MemberRankColor;
				break;
			default:
				rank.text = string.Empty;
				break;
			}
		}

		/// <summary>
		/// Shows a ladder decoration when the user id appears in user_ladder, choosing the sprite
		/// by its index. For example, an id at index 0 gets getAvatarDecor(0), and an id not in the
		/// list hides the decoration.
		/// </summary>
		private void updateDecor()
		{
			if (decorAvatar != null)
			{
				IUsersLibrary inst = TheGame.ioc.getClass<IUsersLibrary>();
				List<string> user_ladder = inst.users.ladders.user_ladder;
				if (user_ladder.Any((string x) => x == _userId.ToString()))
				{
					int num = user_ladder.IndexOf(_userId.ToString());
					decorAvatar.sprite = GUIConstant.getAvatarDecor(num);
					decorAvatar.gameObject.SetActive(true);
				}
				else
				{
					decorAvatar.gameObject.SetActive(false);
				}
			}
		}

		private void updateStatus(ProfileStatus status, long last_online, bool showFullStatus = false)
		{
			if (_statusIcon != null)
			{
				Color color = GUIConstant.ColorAction;
				switch (status)
				{
				case ProfileStatus.online:
					color = GUIConstant.ColorAction;
					break;
				case ProfileStatus.offline:
					color = GUIConstant.ColorWarningAdditional;
					break;
				case ProfileStatus.banned:
					color = GUIConstant.ColorWarningAdditional;
					break;
				}
				_statusIcon.color = color;
			}
			if (!(_status != null))
			{
				return;
			}
			// A repeated offline status with no last-online time leaves the current text,
			// including any running timer, untouched.
			if (status == ProfileStatus.offline && last_online == 0L && _currentProfileStatus == ProfileStatus.offline)
			{
				return;
			}
			_currentProfileStatus = status;
			// Any earlier timer on the label is removed so it can't overwrite the new text.
			_guiTimer.instance.tryRemoveTimer(_status);
			// The live timer is used only when full status is requested and last_online lies in
			// the past by server time. For example, an hour-old last_online shows the localized
			// time-ago phrase with a one-word duration, while 0 falls back to the plain offline
			// word.
			if (showFullStatus && status == ProfileStatus.offline && last_online > 0 && last_online < _serverTime.instance.nowTimestamp)
			{
				string locString = localization.localized(string.Format("dialog/player/status/{0}", "time_ago"));
				_guiTimer.instance.createUpdateTimer(GUITimerSettings.timeFromStartInfinite(_status, last_online.unixTimeStampToDateTime()).apply(delegate(TimeSpan span)
				{
					return (string.Format(locString, TimeFormatter.formatTimeOneWord(span)) as string).firstToUpper();
				}));
			}
			else
			{
				_status.text = (localization.localized(string.Format("dialog/player/status/{0}", status)) as string).firstToUpper();
			}
			Color color2 = Color.white;
			switch (status)
			{
			case ProfileStatus.online:
				color2 = Color.white;
				break;
			case ProfileStatus.offline:
				color2 = GUIConstant.ColorPaltry;
				break;
			case ProfileStatus.banned:
				color2 = GUIConstant.ColorWarningAdditional;
				break;
			}
			_status.color = color2;
		}

		/// <summary>
		/// Opens the profile presenter when the profile is unlocked or is the local player's own.
		/// Otherwise it shakes the lock icon and raises onProfileClickFailed. onProfileClick is
		/// raised in both cases.
		/// </summary>
		private void openProfileAction()
		{
			if (!_locked || _userId == _selfUserId)
			{
				IoCUtility.instantiateWithDependencies<ProfilePresenter>(TheGame.ioc, _userId.ToString());
			}
			else
			{
				if (_lockedIcon != null)
				{
					GUIUtils.shakeLock(_lockedIcon.gameObject);
				}
				if (this.onProfileClickFailed != null)
				{
					this.onProfileClickFailed();
				}
			}
			if (this.onProfileClick != null)
			{
				this.onProfileClick();
			}
		}

		/// <summary>
		/// The event argument is a user id string; the view rebuilds only when it matches the shown
		/// user and that user's info is already cached.
		/// </summary>
		private void profileUpdated(object id)
		{
			string value = id as string;
			IUsersLibrary usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
			if (_userId.ToString() == value && usersLibrary.users.users_info.ContainsKey(value))
			{
				ProfileViewExtension.updateView(this, value, usersLibrary.users.users_info[value]);
			}
		}

		private void statusUpdated(object id)
		{
			string value = id as string;
			IUsersLibrary usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
			if (_userId.ToString() == value && usersLibrary.users.users_info.ContainsKey(value))
			{
				GOUserInfo userInfo = usersLibrary.users.users_info[value];
				updateStatus(usersLibrary.getUserOnlineStatus(value), userInfo.last_online, _showFullStatus);
			}
		}

		/// <summary>
		/// Lets update apply data-driven colors again after updateNickColor or updateСustomBorder.
		/// </summary>
		public void resetCustomColor()
		{
			_customColor = false;
		}
	}
}
