/*
 * Shows a countdown hint in one of two placements: pinned to the top edge without the image, or
 * centred with the image shown. Both placements end in innerShow. It reads the label's localized
 * text once as a format string and starts a GUI timer that fills in the remaining time in long
 * form. A click hides the hint only in the centred placement, so the top hint cannot be dismissed
 * by clicking.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI
{
    public class RebootHint : GUIView, IPointerClickHandler
    {
        #region Position enum

        public enum Position
        {
            Top,
            Center
        }

        #endregion

        private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

        [SerializeField]
        private Image _reconnectImage;
        [SerializeField]
        private Text _reconnectText;
        private string _reconnectFormat;
        /// <summary>
        /// Set by show so that OnPointerClick knows the current placement. Before the first show it
        /// holds the default Top, so clicks do nothing.
        /// </summary>
        private Position _position;

        public void show(Position position, long secondsLeft)
        {
            _position = position;
            if (position == Position.Center)
            {
                showCenter(secondsLeft);
            }
            else
            {
                showTop(secondsLeft);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_position == Position.Center)
            {
                hide();
            }
        }

        private void showTop(long secondsLeft)
        {
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.pivot = new Vector2(0.5f, 1.0f);
            rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 1.0f);
            // With the pivot and anchor both at the top centre, an anchored y of 20 puts the
            // hint's top edge 20 units above the parent's top edge.
            rectTransform.anchoredPosition = new Vector2(0, 20.0f);

            innerShow(showImage: false, secondsLeft: secondsLeft);
        }

        private void showCenter(long secondsLeft)
        {
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(0, 0);

            innerShow(showImage: true, secondsLeft: secondsLeft);
        }

        private void innerShow(bool showImage, long secondsLeft)
        {
            // The localized text is cached on the first call. Later calls reuse the cached format
            // and do not read the label again.
            _reconnectFormat = _reconnectFormat ?? localization.localized(_reconnectText);
            _guiTimer.instance.createUpdateTimer(
                GUITimerSettings.fromDuration(_reconnectText, secondsLeft).apply(
                    span => string.Format(_reconnectFormat, Common.TimeFormatter.formatTimeLong(span))));

            _reconnectImage.gameObject.SetActive(showImage);
            show();
        }
    }
}
