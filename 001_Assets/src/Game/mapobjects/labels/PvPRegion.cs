/*
 * Map label for a region. update hides the label in the Non state and stores the region's extras.
 * It then derives one colour from the state for both label and shield, toggles the hard-mode
 * marker, sets the localized name and passes building data to the two mini icons. Awake installs a
 * notification filter for extra-encounter and boss notifications that keeps only ids found in
 * _extras. The filter reads _extras when it runs, so it follows the latest update. visibleElements
 * shows or hides one container and reports whether the label is on screen.
 */
using System.Collections.Generic;
using Common;
using Data;
using Game.MapObjects.Data;
using Game.Mission;
using GameGUI;
using GameGUI.Notification;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    public class Region : Label
    {
        [SerializeField] private GameObject _enablingContainer;
        [SerializeField] private Image _labelBackground;
        [SerializeField] private Image _iconBackground;
        [SerializeField] private Text _regionName;
        [SerializeField] private PvPBuildingMini buildingLabel1;
        [SerializeField] private PvPBuildingMini buildingLabel2;
        [SerializeField] private Sprite _lockedSprite;
        [SerializeField] private Image _hardMode;

        /// <summary>
        /// Written by update and read by the notification filter set up in Awake.
        /// </summary>
        private string[] _extras;
        private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        public override NotificationType? notificationType => NotificationType.RegionNew;

        private void Awake()
        {
            _labelBackground.material = _iconBackground.material = labelMaterialInstance;

            // пошлем уведомления о дополнительных регионах и факте Боссомании
            var notifiable = SceneUtils.getOrAddComponent<NotifiableFiltering>(gameObject);
            // The filter builds a new dictionary and does not edit its input. Each type's id list
            // is copied, then ids absent from _extras are removed. For example, {RegionBoss: [a,
            // b]} with extras [b] yields {RegionBoss: [b]}.
            notifiable.filter = notifications =>
            {
                var newNotificationsDict = new Dictionary<NotificationType, List<string>>();

                foreach (var p in notifications)
                {
                    var newNotificationList = new List<string>(p.Value);
                    newNotificationList.RemoveAll(id => !_extras.has(item => item == id));
                    newNotificationsDict.Add(p.Key, newNotificationList);
                }

                return newNotificationsDict;
            };
            // Initialized with the extra-encounter and boss notification types, which the filter
            // above then narrows.
            notifiable.init(
                "NotificationContainer",
                true,
                NotificationType.RegionExtraEncounter,
                NotificationType.RegionBoss);
        }

        public override void update(MapObject dataObj)
        {
            var data = (MapObjectRegion)dataObj;
            if (data.state == MapObjectRegion.State.Non)
            {
                gameObject.SetActive(false);
                return;
            }

            _extras = data.extras;

            // States are checked in order Locked, HasMainQuest, HasHardMode, HasSideQuest. Any
            // other state gets ColorCooldown.
            var shieldColor = data.state == MapObjectRegion.State.Locked
                ? GUIConstant.ColorPaltry
                : data.state == MapObjectRegion.State.HasMainQuest
                    ? GUIConstant.ColorAction
                    : data.state == MapObjectRegion.State.HasHardMode
                        ? GUIConstant.ColorHardMode
                        : data.state == MapObjectRegion.State.HasSideQuest
                            ? GUIConstant.ColorActionExtra
                            : GUIConstant.ColorCooldown;
            
            _hardMode.gameObject.SetActive(data.state == MapObjectRegion.State.HasHardMode);
            
            _regionName.text = _localization.instance.localizedOrKey(LocPath.RegionObjects.RegionName(data.id));
            colorizeLabel(_labelBackground, shieldColor);
            colorizeShield(_iconBackground, shieldColor);

            // The icon is chosen only while it is empty or still the lock sprite. Once an
            // achievement sprite is set, later updates keep it, even if the state returns to
            // Locked.
            if (_icon.sprite == null || _icon.sprite == _lockedSprite)
            {
                if (data.state == MapObjectRegion.State.Locked)
                {
                    _icon.sprite = _lockedSprite;
                }
                else
                {
                    // Loads every sprite in this resource folder on each such update. It picks one
                    // whose name contains both "complete" and the region id.
                    var sprites = Resources.LoadAll<Sprite>("GUI/Sprites/achievements");
                    _icon.sprite =
                        sprites.find(item => item.name.Contains("complete") && item.name.Contains(data.regionId));
                }
            }

            // The region state is passed on so that a locked region hides both mini icons.
            buildingLabel1.update(data.buildingData1, data.state);
            buildingLabel2.update(data.buildingData2, data.state);
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            base.visibleElements(targetViewportPos, fieldOfView);
            _enablingContainer.SetActive(isInScreenRange);
            return isInScreenRange;
        }
    }
}
