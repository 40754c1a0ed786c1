/*
 * Map label for another player's PvP ship, showing their avatar, ladder decoration and VIP badge.
 * update takes the user id from the ship data and requests that user from the users library, with
 * a callback that sets the avatar and VIP status. It then refreshes the decoration and renames the
 * tier object after the ship type. Start attaches a taunt messenger for that user, subscribes to
 * "profile_update" and falls back to a default portrait if no avatar was set yet. OnDestroy
 * unsubscribes and removes the stored request. visibleElements shows the parts only while the ship
 * is on screen and active, and reports whether any visibility changed.
 */
using System;
using System.Linq;
using Core;
using Data;
using Data.GameObjects;
using Game.MapObjects.Data;
using GameGUI;
using GameGUI.TauntMessage;
using GameGUI.Windows.Profile;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    public class PvPShip : Label
    {
        [SerializeField] private Image _frame;
        [SerializeField] private Image _shieldBackground;
        [SerializeField] private Image _decor;
        public GameObject shipTierObj;

        /// <summary>
        /// Static, so it is parsed once and shared by every PvPShip label.
        /// </summary>
        private static Color LabelColor = GUIUtils.hexToColor("2e5aab");
        private bool _isAttackable;
        
        /// <summary>
        /// Tracks whether the user is on the ladder, so visibleElements toggles the decor only when
        /// it should be shown.
        /// </summary>
        private bool _withDecor;
        private ProfileViewVIPStatus _vipStatus;

        private string _userId;
        private TauntMessenger _messenger;

        /// <summary>
        /// Set by setAvatar, so Start does not replace an avatar already delivered by the users
        /// library with the default portrait.
        /// </summary>
        private bool _avatarSets;
        private const string DefaultPortrait = "ava_missing_1";

        /// <summary>
        /// Kept as a field so OnDestroy can pass the same delegate and user id to removeRequest.
        /// </summary>
        private Action<GOUserInfoWrapper> _userUpdateAction;
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

        private void Awake()
        {
            _shieldBackground.material = labelMaterialInstance;
            colorizeShield(_shieldBackground, LabelColor);
        }

        protected override void Start()
        {
            base.Start();
            _messenger = TauntMessenger.append(_icon, MessageSource.PvPShip, _userId);
            _eventDispatcher.instance.addEventListener("profile_update", updateProfileDecor);
            if (!_avatarSets)
            {
                setAvatar(DefaultPortrait);
            }
        }

        protected void OnDestroy()
        {
            _eventDispatcher.instance.removeEventListener("profile_update", updateProfileDecor);
            var usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
            usersLibrary.removeRequest(_userUpdateAction, _userId);
        }

        public override void update(MapObject dataObj)
        {
            // dataObj must be a MapObjectPvPShip; the next line dereferences the result of the
            // as-cast.
            var mapObject = dataObj as MapObjectPvPShip;
            var data = mapObject.shipData.shipData;
            _isAttackable = mapObject.state == MapObjectShip.State.Active;
            // Without ship data, the user id, pending request and decoration keep whatever an
            // earlier update set.
            if (data != null)
            {
                _userId = data.user_id.ToString();

                // обновляем профиль
                var usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
                // A failure while resolving the avatar or VIP data is logged here instead of
                // leaving the callback as an exception.
                _userUpdateAction = (user) =>
                {
                    try
                    {
                        var imageId =
                            TheGame.ioc.getClass<IProfileModel>().avatarIdToImageId(user.data.avatar);
                        setAvatar(imageId);
                        updateVIPStatus(user.data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                };
                usersLibrary.getUsers(_userUpdateAction, null, false, false, _userId);

                // выдели наших коллег, да еще и в топе
                updateProfileDecor(null);

                shipTierObj.name = string.Format("ship_{0}", mapObject.shipData.template.ship_type);
            }
        }

        private void updateVIPStatus(GOUserInfo user)
        {
            var status = user.vip_status;
            // Collection and payment levels go to the badge as a two-element array, or as null
            // when the user has no vip_status.
            var intStatus = status != null ? new[] { status.collection, status.payments } : null;
            if (user.show_vip)
            {
                // The badge is created on first need and parented to this label. After that it is
                // only updated or hidden.
                if (_vipStatus == null)
                {
                    _vipStatus = ProfileViewVIPStatus.load(_icon.transform);
                    _vipStatus.transform.parent = gameObject.transform;
                }

                _vipStatus.update(intStatus);
            }
            else if (_vipStatus != null)
            {
                _vipStatus.hide();
            }
        }

        private void setAvatar(string avatar)
        {
            GUIUtils.setMaterialAvatar(_icon.material, avatar);
            _avatarSets = true;
        }
        
        private void updateProfileDecor(object obj)
        {
            // The event payload is read as a user id. An empty or non-string payload refreshes
            // this label, and any other user's id is ignored.
            var updatedUserId = obj as string;
            if (!string.IsNullOrEmpty(updatedUserId) && updatedUserId != _userId)
                return;
            var usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
            var ladder = usersLibrary.users.ladders.user_ladder;
            // The ladder position becomes the decor index; for example, the third entry in
            // user_ladder gives index 2.
            if (ladder.Any(x => x == _userId))
            {
                var num = ladder.IndexOf(_userId);
                _decor.sprite = GUIConstant.getAvatarDecor(num);
                _decor.gameObject.SetActive(true);
                _withDecor = true;
            }
            else
            {
                _decor.gameObject.SetActive(false);
                _withDecor = false;
            }

            // VIP status is refreshed only when the library already holds info for this user.
            if (usersLibrary.users.users_info.ContainsKey(_userId))
                updateVIPStatus(usersLibrary.users.users_info[_userId]);
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            // This runs before the base call, so it uses isInScreenRange from the previous pass.
            _messenger.canShow = _userId != null && isInScreenRange;
            base.visibleElements(targetViewportPos, fieldOfView);

            // + видимость
            var changed = false;
            visible(_shieldBackground, isInScreenRange && _isAttackable, ref changed);
            visible(_icon, isInScreenRange && _isAttackable, ref changed);
            if (_withDecor)
                visible(_decor, isInScreenRange && _isAttackable, ref changed);
            visible(_frame, isInScreenRange && _isAttackable, ref changed);
            if (_vipStatus != null)
                visible(_vipStatus, isInScreenRange && _isAttackable, ref changed);

            return changed;
        }
    }
}
