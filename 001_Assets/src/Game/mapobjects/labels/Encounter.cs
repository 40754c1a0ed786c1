/*
 * Draws an encounter marker from MapObjectEncounter data: shield color, an optional special icon,
 * episode progress, a lock with the level requirement, a cooldown timer and a finished tick.
 * update stores the data and redraws text and colors. LateUpdate keeps the cooldown timer counting
 * every frame, and visibleElements decides which parts appear. Before the first update, _data is
 * null and the marker stays hidden.
 */
using System;
using Game.MapObjects.Data;
using GameGUI;
using GameGUI.Notification;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    // Надпись энкаунтера: пройдено эпизодов из скольких, замок с уровнем, перезарядка побочного энкаунтера, хард-режим
    public class Encounter : LabelWithPointer
    {
        [SerializeField] private Image _shieldBackground;
        [SerializeField] private Text _progressText;
        [SerializeField] private GameObject _lock;
        [SerializeField] private Text _levelRequirementText;
        [SerializeField] private Text _cooldownText;
        [SerializeField] private GameObject _completedTick;

        private MapObjectEncounter _data;

        /// <summary>
        /// Only extra encounters raise a notification. The value is null before the first update
        /// and for ordinary encounters.
        /// </summary>
        public override NotificationType? notificationType =>
            _data != null && _data.isExtraEncounter ? NotificationType.RegionExtraEncounter : (NotificationType?)null;

        private void Awake()
        {
            _shieldBackground.material = labelMaterialInstance;
        }

        public override void update(MapObject dataObj)
        {
            _data = (MapObjectEncounter)dataObj;

            if (!string.IsNullOrEmpty(_data.specialIconName))
            {
                var sprite = GUIConstant.getAvatar(_data.specialIconName);
                // If no sprite is found for the name, the previous icon stays.
                if (sprite != null)
                    _icon.sprite = sprite;
            }

            var color = _data.isHardMode ? GUIConstant.ColorHardMode : GUIConstant.ColorInfo;
            // Locked, cooldown and finished states override the hard-mode or info color with the
            // cooldown color.
            if (_data.state == MapObjectEncounter.State.Locked || _data.state == MapObjectEncounter.State.OnCooldown || _data.state.isFinished())
                color = GUIConstant.ColorCooldown;
            colorizeShield(_shieldBackground, color);
            colorizeLabel(_shieldBackground, color);

            // Shows finished episodes over the total, for example 2/5; visibleElements hides it
            // for single-episode or finished encounters.
            _progressText.text = string.Format("{0}/{1}", _data.finishedEpisodes, _data.episodesCount);
            _levelRequirementText.text = _data.levelRequirement.ToString();
            updateCooldown();

            visibleElements(_targetViewportPos, _lastFOV);
        }

        private void updateCooldown()
        {
            // Outside OnCooldown the timer text is left untouched; visibleElements hides it.
            if (_data.state != MapObjectEncounter.State.OnCooldown)
                return;

            var left = TimeSpan.FromSeconds(Math.Max(0, _data.cooldownRemaining()));
            _cooldownText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)left.TotalHours, left.Minutes, left.Seconds);
        }

        protected override void LateUpdate()
        {
            // Guards the frames before the first update, when _data is still null.
            if (_data != null)
                updateCooldown();
            base.LateUpdate();
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            base.visibleElements(targetViewportPos, fieldOfView);
            var changed = false;
            // When _data is null, shown is false, and the && chains below stop before reading
            // _data.
            var shown = isInScreenRange && _data != null && !_data.state.isInvisible();
            visible(_shieldBackground, shown, ref changed);
            visible(_icon, shown, ref changed);
            visible(_progressText, shown && _data.episodesCount > 1 && !_data.state.isFinished(), ref changed);
            visible(_lock.transform, shown && _data.state == MapObjectEncounter.State.Locked, ref changed);
            // The level number appears only for a Locked encounter with a positive requirement.
            visible(_levelRequirementText, shown && _data.state == MapObjectEncounter.State.Locked && _data.levelRequirement > 0, ref changed);
            visible(_cooldownText, shown && _data.state == MapObjectEncounter.State.OnCooldown, ref changed);
            visible(_completedTick.transform, shown && _data.state.isFinished(), ref changed);
            return changed;
        }
    }
}
