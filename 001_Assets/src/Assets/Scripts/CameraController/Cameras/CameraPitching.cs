/*
 * Sways this object and the scene object named "Skybox" around the local pose each had at Start.
 * The x position follows a sine wave whose amplitude is the Pitch field and whose period in
 * seconds is the Temp field. The z rotation follows a second such wave. The skybox gets the same x
 * shift but the opposite roll, and OnDestroy puts it back at its start pose.
 */
using UnityEngine;
using Platform;

namespace Game.Cameras
{
    public class CameraPitching : MonoBehaviour
    {
        public float xPositionPitch = 0.02f;
        public float xPositionTemp = 6f;

        public float zRotationPitch = 0.6f;
        public float zRotationTemp = 9f;

        private float _deltaTimePositionX = 0f;
        private float _deltaTimeRotation = 0f;

        private Vector3 _startPosition;
        private Vector3 _startRotation;

        private Transform _skybox;
        private Vector3 _startPositionSkybox;
        private Vector3 _startRotationSkybox;

        private void Start()
        {
            _startPosition = transform.localPosition;
            _startRotation = transform.localEulerAngles;

            _skybox = SceneUtils.objectByName<Transform>("Skybox");
            _startPositionSkybox = _skybox.localPosition;
            _startRotationSkybox = _skybox.localEulerAngles;
        }

        private void OnDestroy()
        {
            if(_skybox != null)
            {
                changePositionX(_skybox, _startPositionSkybox, 0);
                changeRotation(_skybox, _startRotationSkybox, 0);
            }
        }

        private void Update()
        {
            _deltaTimePositionX += Time.deltaTime;
            _deltaTimeRotation += Time.deltaTime;

            // Example: with xPositionTemp 6, after 1.5 s the angle is 1.5*360/6 = 90°, so xDelta
            // equals the full 0.02.
            float xDelta = Mathf.Sin(_deltaTimePositionX * 360.0f / xPositionTemp * Mathf.Deg2Rad) * xPositionPitch;
            float zDelta = Mathf.Sin(_deltaTimeRotation * 360.0f / zRotationTemp * Mathf.Deg2Rad) * zRotationPitch;

            changePositionX(transform, _startPosition, xDelta);
            changeRotation(transform, _startRotation, zDelta);

            changePositionX(_skybox, _startPositionSkybox, xDelta);
            changeRotation(_skybox, _startRotationSkybox, -zDelta);

            // Resetting after each full period keeps the timer small, and the sine has nearly
            // returned to zero at that point.
            if (_deltaTimePositionX >= xPositionTemp)
            {
                _deltaTimePositionX = 0;
            }

            if (_deltaTimeRotation >= zRotationTemp)
            {
                _deltaTimeRotation = 0;
            }
        }

        private void changePositionX(Transform target, Vector3 start, float xDelta)
        {
            // Only x is swayed; y and z are restored from the start value every frame.
            target.localPosition = new Vector3(start.x + xDelta, start.y, start.z);
        }

        private void changeRotation(Transform target, Vector3 start, float zDelta)
        {
            target.localRotation = Quaternion.Euler(new Vector3(start.x, start.y, start.z + zDelta));
        }
    }
}
