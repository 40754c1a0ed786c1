/*
 * Wraps a Unity Button so that a click raises onClick only while the button is unlocked; while
 * locked, the click shows the stored tooltip instead, if there is one. Locking switches the
 * background to the shared locked sprite and unlocking restores activeSprite. The context-menu
 * variants also dim the label and reset it to white.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets
{
    // Кнопка, которую можно заблокировать: заблокированная не зовёт onClick, а показывает подсказку с причиной
    public class LockableButton : MonoBehaviour
    {
        public Text label;
        public Image btnBack;
        public Sprite activeSprite;
        [SerializeField] private Button _button;

        public event Action onClick;

        private Tooltip.Settings _lockedTooltip;

        public bool isLocked { get; private set; }

        private void Awake()
        {
            // The listener is registered once, so the lock state is checked on each click rather
            // than when the button is wired.
            _button.onClick.AddListener(click);
        }

        private void click()
        {
            if (!isLocked)
            {
                if (onClick != null)
                    onClick();
                return;
            }

            if (_lockedTooltip != null)
                Tooltip.show(_lockedTooltip, transform);
        }

        // заблокировать с подсказкой по ключу
        public void lockButton(string tooltipKey)
        {
            lockButton(new Tooltip.Settings(gameObject, tooltipKey));
        }

        public void lockButton(Tooltip.Settings tooltip)
        {
            isLocked = true;
            _lockedTooltip = tooltip;
            // The previous sprite is not saved here; unlockButton restores activeSprite instead.
            btnBack.sprite = GUIConstant.ButtonLocked;
        }

        // разблокировать; sprite - новый фон кнопки (null - прежний)
        public void unlockButton(Sprite sprite)
        {
            if (sprite != null)
                activeSprite = sprite;

            isLocked = false;
            _lockedTooltip = null;
            btnBack.sprite = activeSprite;
        }

        // пункт контекстного меню: подсказка по ключу с подставленным значением
        public void lockContextMenu(string tooltipKey, object injection)
        {
            // A null injection uses the key-only tooltip settings.
            lockButton(injection == null
                ? new Tooltip.Settings(gameObject, tooltipKey)
                : new Tooltip.Settings(gameObject, tooltipKey, null, injection));
            label.color = GUIConstant.ColorPaltry;
        }

        public void unlockContextMenu()
        {
            unlockButton(null);
            label.color = Color.white;
        }
    }
}
