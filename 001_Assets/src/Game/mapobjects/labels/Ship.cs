/*
 * Map label for a PvE enemy ship inside a mission. update marks the ship attackable only when the
 * mission under its parent id is active and unfinished and the episode under its own id exists and
 * is unfinished. It then sets the avatar texture and reapplies visibility using the last viewport
 * position and field of view. visibleElements shows the shield and icon only when the ship is on
 * screen and attackable.
 */
using Common;
using Game.MapObjects.Data;
using Game.Mission;
using GameGUI;
using UnityEngine;
using UnityEngine.UI;
using GUIUtils = GameGUI.GUIUtils;

namespace Game.MapObjects.Labels
{
    public class Ship : Label
    {
        [SerializeField] private Image _shieldBackground;
        public GameObject shipTierObj;

        private static Color LabelColor = GUIUtils.hexToColor("2e5aab");
        private bool _isAttackable;

        private LazyInjection<IMissionHelper> _missionHelper = new LazyInjection<IMissionHelper>();
        
        private void Awake()
        {
            _shieldBackground.material = labelMaterialInstance;
            colorizeShield(_shieldBackground, LabelColor);
        }

        public override void update(MapObject dataObj)
        {
            // Reset first, so any early return leaves the ship non-attackable and hidden at the
            // next visibility pass.
            _isAttackable = false;
            
            var missionWrapper = _missionHelper.instance.getActiveMission(dataObj.parentId);
            if (missionWrapper == null || missionWrapper.finished)
                return;
            
            var missionTemplate = missionWrapper.missionTemplate;
            var level = missionTemplate.episodes[dataObj.id];
            if (level != null && !level.finished)
            {
                _isAttackable = true;
                var sprite = GUIConstant.getAvatar(level.player_avatar);
                // Falls back to a fixed default avatar when the episode's player avatar has no
                // sprite.
                if (sprite == null)
                {
                    sprite = GUIConstant.getAvatar("ava_default_1");
                }

                _icon.material.SetTexture(ShaderCachedProperties._AvatarTex, sprite.texture);

                shipTierObj.name = "pve_ship";

                // Visibility is reapplied right away because _isAttackable may have just turned
                // true.
                visibleElements(_targetViewportPos, _lastFOV);
            }
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            base.visibleElements(targetViewportPos, fieldOfView);
            // + видимость
            var changed = false;
            visible(_shieldBackground, isInScreenRange && _isAttackable, ref changed);
            visible(_icon, isInScreenRange && _isAttackable, ref changed);
            return changed;
        }
  }
}
