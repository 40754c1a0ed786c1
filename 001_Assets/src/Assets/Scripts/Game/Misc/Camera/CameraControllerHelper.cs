/*
 * Animates this object's pose towards a target with iTween value tweens, whose update callbacks
 * write the interpolated values onto the transform. Each animation first saves the current pose,
 * so goBack returns to where the object was when the last animation or setCamera call began.
 * Rotation is tweened as Euler angles, with each axis shifted to the shortest turn. The position
 * and rotation tweens share one completion flag and one start time.
 */
using System.Linq;
using Data;
using UnityEngine;

namespace Game.Cameras
{
    public class Transition : MonoBehaviour
    {
        public Vector3 previousPosition { get; private set; }
        public Quaternion previousRotation { get; private set; }
        private const float animateTime = 1;

        /// <summary>
        /// Turns false 0.5 s of real time after the last tween started, even while a one-second
        /// tween is still running.
        /// </summary>
        public bool animated => GetComponent<iTween>() != null && Time.realtimeSinceStartup - _start < .5f;

        [SerializeField] private iTween.EaseType easeType = iTween.EaseType.easeOutQuad;

        public bool isTransitionComplete => _isTransitionComplete;
        private bool _isTransitionComplete;
        private float _start = 0;

        public void animateTransition(Transform targetTransform)
        {
            animateTransition(targetTransform.position, targetTransform.rotation);
        }

        /// <summary>
        /// The pose is saved before iTween.Stop, so interrupting an animation makes goBack return
        /// to the pose it was interrupted at. A tween starts only for a value that differs, and
        /// only the rotation tween receives easeTypeReplace.
        /// </summary>
        private void animateTransition(Vector3 position, Quaternion rotation, float time = animateTime, iTween.EaseType? easeTypeReplace = null)
        {
            previousPosition = transform.position;
            previousRotation = transform.rotation;
            iTween.Stop(gameObject);
            if (transform.position != position)
                tween(time, transform.position, position, nameof(setCameraPosition));
            if (transform.rotation.eulerAngles != rotation.eulerAngles)
            {
                Vector3 r0 = transform.rotation.eulerAngles;
                Vector3 r1 = rotation.eulerAngles;
                Vector3 r = new Vector3(minimizeRotationAngle(r0.x, r1.x), minimizeRotationAngle(r0.y, r1.y), minimizeRotationAngle(r0.z, r1.z));
                tween(time, r0, r, nameof(setCameraRotation), easeTypeReplace);
            }
        }

        /// <summary>
        /// From 350 towards 10, DeltaAngle gives 20, so the tween runs from 350 to 370 instead of
        /// sweeping back 340 degrees.
        /// </summary>
        private float minimizeRotationAngle(float current, float target)
        {
            return current + Mathf.DeltaAngle(current, target);
        }

        public void goBack()
        {
            animateTransition(previousPosition, previousRotation);
        }

        /// <summary>
        /// ignoreTimeScale keeps the tween running while time is paused. iTween calls the onupdate
        /// and oncomplete methods by name, and nameof keeps those names matched to the methods.
        /// </summary>
        private void tween(float time, Vector3 from, Vector3 to, string functionName, iTween.EaseType? easeTypeReplace = null)
        { _start = Time.realtimeSinceStartup;
            _isTransitionComplete = false;
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "time", time,
                "easetype", easeTypeReplace != null ? easeTypeReplace.Value : easeType,
                "onupdate", functionName,
                "ignoreTimeScale", true,
                "oncomplete", nameof(tweencomplete)
            ));
        }

        private void tweencomplete()
        {
            _isTransitionComplete = true;
        }

        private void setCameraPosition(Vector3 newPosition)
        {
            transform.position = newPosition;
        }

        private void setCameraRotation(Vector3 newRotation)
        {
            transform.rotation = Quaternion.Euler(newRotation);
        }

        private void setCamera(Transform cameraTransform)
        {
            previousPosition = transform.position;
            previousRotation = transform.rotation;
            iTween.Stop(gameObject);
            setCameraPosition(cameraTransform.transform.localPosition);
            setCameraRotation(cameraTransform.transform.localRotation.eulerAngles);
        }
    }
}
