/*
 * Draws one milestone tab of the faction event window: a background sprite chosen by tab index and
 * selection state, a status circle with a number, done and lock icons, and a current/max progress
 * text. init has to run before update or setSelected, because both rely on the stored index and
 * max value. Every tab after the first has its background widened 20 units to the left so
 * neighbouring tabs overlap.
 */
using GameGUI.Widgets;
using StringInject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventTabButton : TabButton
    {
        [SerializeField] private Image _background;
        [SerializeField] private Image _circle;
        [SerializeField] private TextMeshProUGUI _number;
        [SerializeField] private Image _doneIcon;
        [SerializeField] private GameObject _lockIcon;
        [SerializeField] private TextMeshProUGUI _progress;

        private int _index;
        private int _maxValue;

        public enum Statuses
        {
            Locked,
            Done,
            Progress,
            Future
        }

        public void init(int index, int maxValue)
        {
            _index = index;
            _maxValue = maxValue;

            var space = 0;
            if (index > 0) space = -20;
            // Only offsetMin.x changes, so each init call moves the left edge another 20 units for
            // non-first tabs.
            _background.RectTransform().offsetMin = new Vector2(_background.RectTransform().offsetMin.x + space, _background.RectTransform().offsetMin.y);
            
            setBackground(_index, false);
        }
        
        public void update(Statuses status, int curValue)
        {
            _doneIcon.gameObject.SetActive(status == Statuses.Done);
            _lockIcon.SetActive(status == Statuses.Locked);
            // The number shows only for Progress and Future; Done and Locked show their icon
            // instead.
            _number.gameObject.SetActive(status == Statuses.Progress || status == Statuses.Future);
            _number.text = (_index + 1).ToString();

            // Done takes the done icon's colour for the circle; Progress paints circle and number
            // orange; Locked and Future paint both white.
            switch (status)
            {
                case Statuses.Done:
                    _circle.color = _doneIcon.color;
                    break;
                case Statuses.Progress:
                    _circle.color = GUIUtils.hexToColor("FF9000");
                    _number.color = _circle.color;
                    break;
                case Statuses.Locked:
                case Statuses.Future:
                    _circle.color = Color.white;
                    _number.color = _circle.color;
                    break;
            }

            // Locked tabs can't be clicked.
            button.interactable = status != Statuses.Locked;
            // The template is reset on every update before format fills it with curValue and the
            // max, e.g. 2/5 with the 5 drawn smaller.
            _progress.text = "{0}/<size=-20>{1}";
            _progress.format(curValue, _maxValue);
        }

        public override void setSelected(bool toSelected)
        {
            base.setSelected(toSelected);
            setBackground(_index, toSelected);
        }

        private void setBackground(int index, bool toSelected)
        {
            // Loads tab{n} when selected and tab{n}_frame otherwise, with n one-based; e.g. index
            // 0 unselected loads GUI/Sprites/Tabs/tab1_frame.
            _background.sprite = Resources.Load<Sprite>($"{"GUI/Sprites/Tabs/"}{"tab"}{index + 1}{(toSelected ? string.Empty : "_frame")}");
        }
    }
}
