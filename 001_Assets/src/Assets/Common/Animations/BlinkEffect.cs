/*
 * Sweeps a UI Image across its parent, pauses three seconds and repeats, while the nearest parent
 * CanvasGroup is missing or interactable. Update starts the loop coroutine, and it stops the loop
 * and hides the Image when the group becomes non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Animations {
    public class BlinkEffect : MonoBehaviour {
        private const float Pause = 3f;
        private const int MovePerSecond = 3000;
        private RectTransform _selfRectTransform;
        private CanvasGroup _parentCanvasGroup;
        private bool _active;

        // Use this for initialization
        private void Start() {
            _selfRectTransform = GetComponent<RectTransform>();
            _parentCanvasGroup = GetComponentInParent<CanvasGroup>();
        }

        private void OnDisable() {
            _active = false;
        }

        // Update is called once per frame
        private void Update() {
            if(_parentCanvasGroup!=null && !_parentCanvasGroup.interactable){
                // Stopping the tween and clearing _active also ends the waiting coroutine at its
                // next frame check.
                if (_active) {
                    iTween.Stop(gameObject);
                    GetComponent<Image>().enabled = false;
                    _active = false;
                }
                return;
            }
            if(!_active) {
                // The coroutine sets _active before its first yield, so Update starts only one
                // loop at a time.
                StartCoroutine(animationCoroutine());
            }
        }


        private System.Collections.IEnumerator animationCoroutine() {
            _active = true;
            while(_active) {
                GetComponent<Image>().enabled = true;
                var nextLoopTime = Time.realtimeSinceStartup + animate() + Pause;
                while(Time.realtimeSinceStartup < nextLoopTime) {
                    if(!_active) {
                        yield break;
                    }
                    yield return null;
                }
            }
        }

        private float animate() {
            _selfRectTransform.anchoredPosition = Vector2.zero;
            // The travel covers the parent's width plus the element's own width, so it leaves
            // fully. Example: 600 plus 300 gives 900 units in 0.3 s at 3000 per second, and a 3.3
            // s loop with the pause.
            var to = transform.parent.GetComponent<RectTransform>().rect.width + _selfRectTransform.rect.width;
            var time = to / MovePerSecond;
            iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", to,
                "time", time, "onUpdate", "updateAnchoredPosition", "ignoreTimeScale", true));
            return time;
        }

        private void updateAnchoredPosition(float xPos) {
            _selfRectTransform.anchoredPosition = new Vector2(xPos, 0);
        }
    }
}
