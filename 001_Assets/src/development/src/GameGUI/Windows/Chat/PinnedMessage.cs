/*
 * Shows a pinned chat message as a panel that switches between a trimmed text and the full text on
 * tap. Awake records the panel's layout height. init shows the trimmed text, and setInactiveState
 * hides everything and resets the height to StartHeight. Each height change is reported through
 * onChangeMessageHeight: the panel height plus 20, or 0 when hidden, so the owner can make room.
 * When the player's clan rights allow it, a tap also toggles an unpin button that hides the panel
 * and raises onUnpinned.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Data.GameObjects.Chat;

namespace GameGUI.Windows.Chat
{
    public class PinnedMessage : MonoBehaviour
    {
        public const int StartHeight = 220;
        
        [SerializeField] private RectTransform _rect;
        [SerializeField] private Button _pinnedClick;
        [SerializeField] private Button _unpinnedBtn;
        [SerializeField] private Text _pinnedText;
        [SerializeField] private Text _pinnedTextLong;
        private Data.GameObjects.Chat.RoomType _roomType;
        private bool _contextShow;
        private float _startheight;

        public Action onUnpinned;
        public Action<float> onChangeMessageHeight;
        private void Awake()
        {
            // Captured before any resize, so this is the collapsed height restored when the full
            // text is toggled off.
            _startheight = _rect.sizeDelta.y;
            // Clears any listeners already on both buttons, including ones set in the inspector,
            // so each tap runs only these handlers.
            _pinnedClick.onClick.RemoveAllListeners();
            _pinnedClick.onClick.AddListener(showUnPinnedContext);
            _unpinnedBtn.onClick.RemoveAllListeners();
            _unpinnedBtn.onClick.AddListener(unPinnedMessage);
        }

        public void init(string text)
        {
            // Resetting first deactivates the object and reports height 0. The object is then
            // shown again and its real height is reported below.
            setInactiveState();
            gameObject.SetActive(true);
            _pinnedText.gameObject.SetActive(true);
            _pinnedTextLong.gameObject.SetActive(false);
            _pinnedText.text = text;
            _pinnedTextLong.text = text;
            // Trims only the short text to its height; the long copy keeps the whole message for
            // the expanded view.
            GUIUtils.CutTextHeight(_pinnedText);
            if (onChangeMessageHeight != null)
            {
                onChangeMessageHeight(_rect.sizeDelta.y + 20f);
            }
        }

        public void setInactiveState()
        {
            _contextShow = false;
            _rect.sizeDelta = new Vector2(_rect.rect.width, StartHeight);
            _pinnedText.gameObject.SetActive(false);
            _pinnedTextLong.gameObject.SetActive(false);
            gameObject.SetActive(false);
            _unpinnedBtn.gameObject.SetActive(false);
            
            if (onChangeMessageHeight != null)
            {
                onChangeMessageHeight(0f);
            }
        }
        
        private void unPinnedMessage()
        {
            setInactiveState();
            if (onUnpinned != null)
            {
                onUnpinned();
            }
        }

        private void showUnPinnedContext()
        {
            // The expanded flag and the unpin button toggle separately. The button only flips when
            // the player may pin, so without that right it stays hidden.
            _contextShow = !_contextShow;
            if (ClanGOHelper.PlayerRights.canPinnedMessage)
            {
                _unpinnedBtn.gameObject.SetActive(!_unpinnedBtn.gameObject.activeSelf);
            }
            
            if (_contextShow)
            {
                _pinnedTextLong.gameObject.SetActive(true);
                _pinnedText.gameObject.SetActive(false);
                // Grows the panel by the extra height the full text needs. For example, a start
                // height of 220, a long text of 180 and a short text of 60 give 220 + 180 - 60 =
                // 340.
                _rect.sizeDelta = new Vector2(_rect.rect.width, _startheight + _pinnedTextLong.preferredHeight - _pinnedText.preferredHeight);
                if (onChangeMessageHeight != null)
                {
                    onChangeMessageHeight(_rect.sizeDelta.y + 20f); 
                }
            }
            else
            {
                _pinnedTextLong.gameObject.SetActive(false);
                _pinnedText.gameObject.SetActive(true);
                _rect.sizeDelta = new Vector2(_rect.rect.width, _startheight);
                if (onChangeMessageHeight != null)
                {
                    onChangeMessageHeight(_rect.sizeDelta.y + 20f);
                }
            }
        }
    }
}
