/*
 * Sets the chat button's look and its click outcome from two flags, chat enabled and server
 * active. tryChangeChatState must run before the first click, because openChat reads the nullable
 * enabled flag's Value. A click then raises onChatClick or shows a tooltip explaining why chat
 * can't open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class ChatButton : MonoBehaviour
    {
        private const float DisableAlpha = 0.5f;

        [SerializeField] private Button _chatBtn;
        [SerializeField] private Transform _chatTooltipAnchor;
        [SerializeField] private Image _iconImage;
        [SerializeField] private GameObject _loading;


        public bool isActive;
        
        private bool? _isEnabled;
        private bool _isServerActive;
        
        public event Action onChatClick;

        public void Start()
        {
            _chatBtn.onClick.RemoveAllListeners();
            _chatBtn.onClick.AddListener(openChat);
        }

        public bool tryChangeChatState(bool isEnabled, bool serverActive)
        {
            // The first call always applies because _isEnabled starts null; later calls with
            // unchanged flags return false and touch nothing.
            if (_isEnabled.HasValue && isEnabled == _isEnabled.Value && _isServerActive == serverActive)
            {
                return false;
            }

            _isEnabled = isEnabled;
            _isServerActive = serverActive;

            _loading.SetActive(!serverActive);
            _iconImage.gameObject.SetActive(serverActive);
            // Disabled chat dims the icon to half alpha instead of hiding it.
            _iconImage.color = GUIUtils.alphaTo(_iconImage.color, _isEnabled.Value ? 1f : DisableAlpha);
            return true;
        }

        private void openChat()
        {
            if (_isEnabled.Value && _isServerActive)
            {
                onChatClick?.Invoke();
            }else if (!_isServerActive)
            {
                Tooltip.show("chat_unavailable", _chatTooltipAnchor);
            }
            else
            {
                Tooltip.show("chat_rooms_empty", _chatTooltipAnchor);
            }
        }
    }
}
