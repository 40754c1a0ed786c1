/*
 * Map label for a PvP building. update reads a MapObjectPvPBuilding, records whether it is locked
 * and stores its id, and picks the shield colour, label colour and icon from its lock, reward and
 * ownership state. Start attaches a taunt messenger to the icon background, using the id stored by
 * any earlier update. visibleElements runs after the base class has computed isInScreenRange. It
 * shows the label, icon and name only on screen, shows the pointer only off screen for unlocked
 * buildings, and lets taunts show only for unlocked on-screen buildings.
 */
using Common;
using Data;
using Game.MapObjects.Data;
using Game.Mission;
using GameGUI;
using GameGUI.Notification;
using GameGUI.TauntMessage;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    public class PvPBuilding : LabelWithPointer
    {
        [SerializeField] private Image _labelBackground;
        [SerializeField] private Image _iconBackground;
        [SerializeField] private Text _buildingName;
        [SerializeField] private Sprite _rewardSprite;
        [SerializeField] private Sprite _ownerSprite;
        [SerializeField] private Sprite _notOwnerSprite;
        private bool _isLocked;
        
        private string _realBuildingId;
        private TauntMessenger _messenger;
        private LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        public override NotificationType? notificationType => NotificationType.PvPBuildingNew;

        private void Awake()
        {
            // All three backgrounds share one material instance, so colouring any of them through
            // the material shares state.
            _pointerBackground.material = _iconBackground.material = _labelBackground.material =
                labelMaterialInstance;
        }

        protected override void Start()
        {
            base.Start();
            _messenger = TauntMessenger.append(_iconBackground, MessageSource.Building, _realBuildingId);
        }

        public override void update(MapObject dataObj)
        {
            var data = (MapObjectPvPBuilding)dataObj;
            _isLocked = data.state == MapObjectPvPBuilding.State.Locked;
            _realBuildingId = data.id;
            // update can run before Start has created the messenger; in that case the id is only
            // stored in _realBuildingId, and Start passes it to TauntMessenger.append.
            if (_messenger != null)
            {
                _messenger.changeSourceId(data.id);
            }
            // Locked wins, then a pending reward, then ownership. For example, an owned building
            // with a reward gets ColorAttention, not ColorInfo.
            var shieldColor = _isLocked
                ? GUIConstant.ColorPaltry
                : data.hasReward
                    ? GUIConstant.ColorAttention
                    : data.state == MapObjectPvPBuilding.State.UserIsOwner
                        ? GUIConstant.ColorInfo
                        : GUIConstant.ColorWarning;
            var labelColor = _isLocked ? GUIConstant.ColorPaltry : GUIConstant.ColorInfo;
            colorizeLabel(_labelBackground, labelColor);
            colorizeLabel(_pointerBackground, labelColor);
            colorizeShield(_iconBackground, shieldColor);
            _icon.sprite = data.hasReward
                ? _rewardSprite
                : data.state == MapObjectPvPBuilding.State.UserIsOwner
                    ? _ownerSprite
                    : _notOwnerSprite;

            // name
            _buildingName.text =
                _localization.instance.localizedOrKey(LocPath.RegionObjects.PvpBuildingName(gameObject.name));
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            base.visibleElements(targetViewportPos, fieldOfView);

            // The close-range animator flag is set only while the field of view is below 23.
            _animatorPreserves.SetBool(_isInCloseRangeParameter, fieldOfView < 23f);
            _labelBackground.gameObject.SetActive(isInScreenRange);
            _iconBackground.gameObject.SetActive(isInScreenRange);
            // The pointer is the opposite of the on-screen parts: it appears only when the
            // building is off screen and not locked.
            _pointerBackground.gameObject.SetActive(!isInScreenRange && !_isLocked);
            _buildingName.gameObject.SetActive(isInScreenRange);

            _messenger.canShow = !_isLocked && isInScreenRange;
            return true;
        }
  	}
}
