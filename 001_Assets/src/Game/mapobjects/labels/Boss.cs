/*
 * Draws a boss marker on the region map from MapObjectBoss state. update stores the state and
 * tints the shield with the cooldown color for cooldown or finished bosses, and the boss color
 * otherwise. On cooldown it also fills a progress image and writes the remaining time.
 * visibleElements shows the shield and icon only for an existing boss in screen range, and the
 * progress and timer only on cooldown. The timer text changes only when update is called.
 */
using System;
using Game.MapObjects.Data;
using GameGUI;
using GameGUI.Notification;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    // Надпись босса: цвет по состоянию, у босса на перезарядке - оставшееся время
    public class Boss : Label
    {
        [SerializeField] private Image _shieldBackground;
        [SerializeField] private Image _cooldownProgress;
        [SerializeField] private Text _cooldownText;

        private MapObjectBoss.State _state = MapObjectBoss.State.NotExisting;

        public override NotificationType? notificationType => NotificationType.RegionBoss;

        private void Awake()
        {
            _shieldBackground.material = labelMaterialInstance;
        }

        public override void update(MapObject dataObj)
        {
            var data = (MapObjectBoss)dataObj;
            _state = data.state;

            bool onCooldown = _state == MapObjectBoss.State.Cooldown;
            colorizeShield(_shieldBackground, onCooldown || _state == MapObjectBoss.State.Finished ? GUIConstant.ColorCooldown : GUIConstant.ColorBoss);

            if (onCooldown)
            {
                // Example: a duration of 3600 with 900 s remaining gives 0.75. A zero duration
                // shows the bar full instead of dividing by zero.
                _cooldownProgress.fillAmount = data.cooldownDuration > 0 ? 1f - (float)data.remainCooldownDuration / data.cooldownDuration : 1f;
                var left = TimeSpan.FromSeconds(Math.Max(0, data.remainCooldownDuration));
                // Hours come from TotalHours, so 26 hours shows as 26:00:00. A negative remainder
                // is clamped to 00:00:00.
                _cooldownText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)left.TotalHours, left.Minutes, left.Seconds);
            }
            visibleElements(_targetViewportPos, _lastFOV);
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            base.visibleElements(targetViewportPos, fieldOfView);
            var changed = false;
            var exists = isInScreenRange && _state != MapObjectBoss.State.NotExisting;
            var onCooldown = exists && _state == MapObjectBoss.State.Cooldown;
            visible(_shieldBackground, exists, ref changed);
            visible(_icon, exists, ref changed);
            visible(_cooldownProgress, onCooldown, ref changed);
            visible(_cooldownText, onCooldown, ref changed);
            return changed;
        }
    }
}
