/*
 * Drives a Bool on a ButtonExtended's animator from its pointer events, using the name set as its
 * pressed trigger as the Bool parameter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Animations {
    public class ButtonAnimation : MonoBehaviour {
        public ButtonExtended targetButton;
        private string _pressedAnimationBoolName;

        private void Start() {
            targetButton = targetButton ?? GetComponent<ButtonExtended>();
            _pressedAnimationBoolName = targetButton.animationTriggers.pressedTrigger;
            if(!targetButton || !targetButton.animator) {
                return;
            }
            targetButton.onDown += () => targetButton.animator.SetBool(_pressedAnimationBoolName, true);
            targetButton.onUp += () => targetButton.animator.SetBool(_pressedAnimationBoolName, false);
            // Re-entering while still held shows the pressed state again, and leaving always
            // clears it.
            targetButton.onEnter += () => targetButton.animator.SetBool(_pressedAnimationBoolName, targetButton.isHeld);
            targetButton.onExit += () => targetButton.animator.SetBool(_pressedAnimationBoolName, false);
        }
    }
}
