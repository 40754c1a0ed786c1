/*
 * Draws a chest marker that appears only for an Active chest within screen range, tinted with the
 * action color. Any other state hides the marker and sets the paltry color for the next time it
 * shows. update stores the state and reapplies visibility.
 */
using Game.MapObjects.Data;
using GameGUI;
using GameGUI.Notification;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    // Надпись сундука на карте: видна только у сундука, который можно открыть
    public class Chest : Label
    {
        [SerializeField] private Image _shieldBackground;

        /// <summary>
        /// Starts as Locked, so the marker stays hidden until an update reports Active.
        /// </summary>
        private MapObjectChest.State _state = MapObjectChest.State.Locked;

        private void Awake()
        {
            _shieldBackground.material = labelMaterialInstance;
        }

        public override void update(MapObject dataObj)
        {
            var data = (MapObjectChest)dataObj;
            _state = data.state;
            colorizeShield(_shieldBackground, _state == MapObjectChest.State.Active ? GUIConstant.ColorAction : GUIConstant.ColorPaltry);
            visibleElements(_targetViewportPos, _lastFOV);
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            base.visibleElements(targetViewportPos, fieldOfView);
            var changed = false;
            var shown = isInScreenRange && _state == MapObjectChest.State.Active;
            visible(_shieldBackground, shown, ref changed);
            visible(_icon, shown, ref changed);
            return changed;
        }
    }
}
