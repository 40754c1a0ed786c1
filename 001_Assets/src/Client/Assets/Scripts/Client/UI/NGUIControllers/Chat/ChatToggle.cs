/*
 * Implements one chat-room tab as a Unity Toggle. init stores the room type, id and ban info,
 * picks the label from the room type and rewires onValueChanged so that switching the tab on
 * raises onToggleOn. muteChannel and unMuteFriend flip the mute state, which sets the icons and
 * colours and decides whether the tab subscribes to chat notifications through trySubscriveNotif.
 */
using System;
using Data;
using Data.GameObjects;
using Data.GameObjects.Chat;
using GameGUI.Notification;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Chat
{
    public class ChatToggle : Toggle
    {
        /// <summary>
        /// Raised from changeToggle only when the toggle becomes on, with the type, id and ban info
        /// that init stored.
        /// </summary>
        public event Action<RoomType, string, BanInfo> onToggleOn;

        [SerializeField] private TMPro.TextMeshProUGUI _name;
        [SerializeField] private ProfileView _profile;
        [SerializeField] private GameObject _mute;
        [SerializeField] private GameObject _block;

        protected NotifiableTarget _notifiable;
        protected LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        private RoomType _type;
        private string _id;
        private int _countUpd = 0;
        private bool _isMute = false;
        private BanInfo _banInfo;
        private bool _initNotif = false;

        private const string ClanLoc = "dialog/clan/title";
        private const string DivisionLoc = "clans/league/title";
        private const string NoobLoc = "chat/channel/newbie/name";
        private const string GlobalLoc = "chat/channel/global/name";
        private const string RegionLoc = "chat/channel/region/name";
        private const string RegionSubLoc = "dialog/settings/change/language/{0}";

        public const int DottWidth = 40;
        public const int MuteWidth = 50;
        public const int StatusIconWidth = 30;

        public string id
        {
            get { return _id; }
        }

        public bool isMute
        {
            get { return _isMute; }
        }

        public RoomType type
        {
            get { return _type; }
        }

        public int oderId { get; set; }

        public int siblingIndex
        {
            // Write-only; it reorders this tab among its parent's children.
            set { this.transform.SetSiblingIndex(value); }
        }

        public void init(RoomType type, string id, string personId, BanInfo banInfo)
        {
            _type = type;
            _id = id;
            _banInfo = banInfo;

            if (type == RoomType.global)
            {
                _name.text = _localization.instance.localizedOrKey(GlobalLoc);
            }
            else if (type == RoomType.region)
            {
                // A region id with exactly one ':' uses its second part, lowercased, in the
                // language key, so "x:EN" gives "dialog/settings/change/language/en"; any other
                // shape falls back to the generic region name.
                var splitedId = id.Split(':');
                _name.text = splitedId.Length == 2 ? _localization.instance.localizedOrKey(string.Format(RegionSubLoc, splitedId[1].ToLower())) : _localization.instance.localizedOrKey(RegionLoc);
            }
            else if (type == RoomType.clan)
            {
                _name.text = _localization.instance.localizedOrKey(ClanLoc);
            }
            else if (type == RoomType.noob)
            {
                _name.text = _localization.instance.localizedOrKey(NoobLoc);
            }
            else if (type == RoomType.@private)
            {
                // Private rooms show the other person's profile instead of a text label; personId
                // is used only here.
                _name.gameObject.SetActive(false);
                _profile.gameObject.SetActive(true);
                _profile.update(personId);
                _profile.isStatusSync = true;
            }
            else
            {
                // Other room types show the raw enum name.
                _name.text = type.ToString();
            }

            this.name = id;
            // Clearing listeners first means repeated init calls leave a single changeToggle
            // handler.
            onValueChanged.RemoveAllListeners();
            onValueChanged.AddListener(on => changeToggle()); // как в префабе: onValueChanged -> changeToggle
            trySubscriveNotif();
        }

        public void muteChannel(bool strongMute = false)
        {
            // Without strongMute this flips the state; with it the tab ends up muted, e.g. already
            // muted plus strongMute stays muted.
            _isMute = !_isMute || strongMute;
            if (_isMute)
            {
                // A muted tab drops its pending notification.
                _notifiable.removeNotification();
            }

            trySubscriveNotif();

            if (_type == RoomType.@private)
            {
                // Private rooms show the block marker instead of the mute marker.
                _block.SetActive(_isMute);
            }
            else
            {
                _mute.SetActive(_isMute);

                // The selected tab is black; otherwise a muted tab is dimmed and an active one is
                // white.
                _name.color = isOn ? Color.black : _isMute ? GUIConstant.settings.primaryColors.paltry : Color.white;
            }

            // The nick takes the warning colour while muted or when the profile is banned.
            _profile.updateNickColor(_isMute || _profile.profileStatus == ProfileStatus.banned ? GUIConstant.ColorWarningAdditional : GUIConstant.settings.profileColors.profileNameColor);
        }

        public void unMuteFriend()
        {
            _isMute = false;

            trySubscriveNotif();

            // Private-room counterpart of muteChannel: it always clears the mute, so the colour
            // below depends only on the banned status.
            _block.SetActive(false);

            _profile.updateNickColor(_isMute || _profile.profileStatus == ProfileStatus.banned ? GUIConstant.ColorWarningAdditional : GUIConstant.settings.profileColors.profileNameColor);
        }

        public void activateToogle()
        {
            // Setting isOn fires onValueChanged when the value changes, which reaches changeToggle
            // and onToggleOn.
            this.isOn = true;
        }

        public void changeToggle()
        {
            _name.color = isOn ? Color.black : _isMute ? GUIConstant.settings.primaryColors.paltry : Color.white;
            if (isOn && onToggleOn != null)
            {
                onToggleOn(_type, _id, _banInfo);
            }

        }

        private void trySubscriveNotif()
        {
            // Subscribes only while unmuted and not selected.
            if (!_initNotif && !_isMute && !isOn)
            {
                _notifiable = NotificationUtils.notifyAboutMe(gameObject, id, NotificationType.Chat);
            }
        }
    }
}
