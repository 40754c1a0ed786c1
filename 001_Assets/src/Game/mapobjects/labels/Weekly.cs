/*
 * Map label for the weekly event. update shows the current day and colours the label and shield by
 * state: ActiveColor for Active, ColorPaltry for Disabled, and ColorCooldown otherwise. The
 * completed tick appears only in the Finished state. visibleElements toggles every direct child to
 * match on-screen status.
 */
using Data;
using Game.MapObjects.Data;
using GameGUI;
using GameGUI.Notification;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    public class Weekly : Label
    {
	    private const string ActiveColor = "2e5aab";

        [SerializeField] private Image _labelBackground;
        [SerializeField] private Image _iconBackground;
        [SerializeField] private Image _completedTick;
        [SerializeField] private Text _weeklyDay;
        
        public override NotificationType? notificationType => NotificationType.Weekly;

        private void Awake()
        {
            // Label and icon backgrounds share one material instance.
            _labelBackground.material = _iconBackground.material = labelMaterialInstance;
        }

        public override void update(MapObject dataObj)
        {
            var data = (MapObjectWeekly)dataObj;
            _weeklyDay.text = data.currentDay;
            var shieldColor = data.state == MapObjectWeekly.State.Active
                ? GUIUtils.hexToColor(ActiveColor)
                : data.state == MapObjectWeekly.State.Disabled
                    ? GUIConstant.ColorPaltry
                    : GUIConstant.ColorCooldown;
            colorizeLabel(_labelBackground, shieldColor);
            colorizeShield(_iconBackground, shieldColor);
            _completedTick.gameObject.SetActive(data.state == MapObjectWeekly.State.Finished);
        }

        protected override bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            base.visibleElements(targetViewportPos, fieldOfView);
            // Only direct children are toggled; the label's own GameObject stays active.
            foreach (Transform child in transform)
                child.gameObject.SetActive(isInScreenRange);
            return isInScreenRange;
        }
    }
}
