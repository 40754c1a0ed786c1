/*
 * Cross-fades a button's label, background, icon and lock icon between an active and an inactive
 * colour pair. init stores the four colours, and Start finds the graphics by child name ("Text",
 * "Icon", "Locked") and on the object itself. The button is then snapped to the inactive look with
 * a zero-length fade, and OnEnable does the same each time the object is re-enabled. Until init
 * runs, all four colours keep their default value of transparent black.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    namespace Panels
    {
        namespace Transition
        {
            public class TransitionButtonColor : MonoBehaviour
            {
                private TMPro.TextMeshProUGUI _textMeshPro;
                private Image _background;
                private Image _icon;
                private Image _iconLocked;

                /// <summary>
                /// Content colours are shared by the text and both icons, and background colours go
                /// only to the Image on this object.
                /// </summary>
                private Color _activeContent;
                private Color _activeBackground;
                private Color _inactiveContent;
                private Color _inactiveBackground;

                private void Start()
                {
                    // Any of these lookups may come back null, so swapAsColorToActive checks each
                    // graphic before fading it.
                    _textMeshPro = Platform.SceneUtils.findChildRecursive<TMPro.TextMeshProUGUI>(gameObject, "Text");
                    _background = GetComponent<Image>();
                    _icon = Platform.SceneUtils.findChildRecursive<Image>(gameObject, "Icon");
                    _iconLocked = Platform.SceneUtils.findChildRecursive<Image>(gameObject, "Locked");

                    swapColorToActive(false, 0f);
                }

                public void init(Color _activeContent, Color _activeBackground, Color _inactiveContent, Color _inactiveBackground)
                {
                    this._activeContent = _activeContent;
                    this._activeBackground = _activeBackground;
                    this._inactiveContent = _inactiveContent;
                    this._inactiveBackground = _inactiveBackground;
                }

                /// <summary>
                /// Unity calls OnEnable before Start on the first activation, so at that point the
                /// references are still null and this call does nothing; on later re-enables it
                /// resets the button to inactive at once.
                /// </summary>
                private void OnEnable()
                {
                    swapColorToActive(false, 0f);
                }

                /// <summary>
                /// The fades ignore time scale and include alpha. For example,
                /// swapColorToActive(true) moves the text and icons to _activeContent and the
                /// background to _activeBackground over 0.1 s.
                /// </summary>
                public void swapColorToActive(bool active, float duration = 0.1f)
                {
                    if (_textMeshPro != null)
                        _textMeshPro.CrossFadeColor(active ? _activeContent : _inactiveContent, duration, true, true);
                    if (_background != null)
                        _background.CrossFadeColor(active ? _activeBackground : _inactiveBackground, duration, true, true);
                    if (_icon != null)
                        _icon.CrossFadeColor(active ? _activeContent : _inactiveContent, duration, true, true);
                    if (_iconLocked != null)
                        _iconLocked.CrossFadeColor(active ? _activeContent : _inactiveContent, duration, true, true);
                }
            }
        }
    }
}
