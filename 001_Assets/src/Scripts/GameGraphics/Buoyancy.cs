/*
 * Keeps an object floating at a fixed height above the scene's PlaneOcean, easing it toward a
 * target position and yaw that Move and Rotate shift, while adding a slow sine-wave pitch and
 * roll. Start finds the ocean, takes the targets from the current transform and gives each wave a
 * random phase. LateUpdate runs UpdateStatic only when an ocean was found and the time scale is
 * above GraphicsSettings.TimeScaleUIMode. Each run smooths the position, rebuilds the euler angles
 * from yaw and waves, then adds a local roll that grows with yaw changes and fades back to zero.
 */
using UnityEngine;
using System;

namespace GameGraphics
{
    public class Buoyancy : MonoBehaviour
    {
        /// <summary>
        /// One sine wave: Time is its phase in cycles and grows by deltaTime times Frequency, so
        /// Frequency 0.02 gives one cycle every 50 seconds; Amplitude is in radians, so 0.1 tilts
        /// about 5.7 degrees.
        /// </summary>
        [Serializable]
        public class Dusting
        {
            [NonSerialized]
            [HideInInspector]
            public float Time;

            [Range(0f, 1f)]
            public float Amplitude = 0.1f;
            [Range(0f, 1f)]
            public float Frequency = 0.02f;
        }

        private PlaneOcean _ocean;
        public float Offset;
        public Vector2 Spread = new Vector2(1f, 1f);
        public Vector2 TargetOceanPos;
        public float TargetYaw;
        public Dusting Pitching;
        public Dusting Rolling;

        [Range(0f, 1f)]
        public float SmoothTimePos = 0.1f;
        [Range(0f, 1f)]
        public float SmoothTimeAngular = 0.7f;

        private float _currentAngleX = 0;
        private float _currentAngleZ = 0;

        private float _angularVelocityX;
        private float _angularVelocityZ;
        private Vector3 _velocity;

        private float _prevYaw;
        private float _localRoll;
        [Range(-3f, 3f)]
        public float LocalRollMultiplier = 1f;


        // Use this for initialization
        void Start()
        {
            _ocean = FindObjectOfType<PlaneOcean>();

            TargetOceanPos = new Vector2(transform.position.x, transform.position.z);
            TargetYaw = transform.rotation.eulerAngles.y;
            _prevYaw = TargetYaw;

            // The random phase in [0, Frequency*100) cycles gives each instance its own starting
            // point in the wave.
            Pitching.Time = UnityEngine.Random.value * Pitching.Frequency * 100;
            Rolling.Time = UnityEngine.Random.value * Rolling.Frequency * 100;
        }

        private void LateUpdate()
        {
            if (_ocean != null && Time.timeScale > GraphicsSettings.TimeScaleUIMode)
            {
                UpdateStatic();
            }
        }

        private void UpdateStatic()
        {
            Vector3 targetPos = new Vector3(TargetOceanPos.x, _ocean.transform.position.y + Offset, TargetOceanPos.y);
            transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref _velocity, SmoothTimePos);

            Pitching.Time += Time.deltaTime * Pitching.Frequency;
            Rolling.Time += Time.deltaTime * Rolling.Frequency;

            _currentAngleX = Mathf.Sin(Pitching.Time * Mathf.PI * 2) * Pitching.Amplitude;
            _currentAngleZ = Mathf.Sin(Rolling.Time * Mathf.PI * 2) * Rolling.Amplitude;

            // Eases yaw along the shorter arc; the yaw velocity state lives in _angularVelocityX.
            float targetYaw = Mathf.SmoothDampAngle(transform.eulerAngles.y, TargetYaw, ref _angularVelocityX, SmoothTimeAngular);
            transform.eulerAngles = new Vector3(Mathf.Rad2Deg * (_currentAngleX), targetYaw, Mathf.Rad2Deg * _currentAngleZ);

            // DeltaAngle gives the signed yaw change since last frame in -180..180, so Rotate(2)
            // with multiplier 1 adds 2 degrees of roll, which the next line damps back toward
            // zero.
            _localRoll += Mathf.DeltaAngle(_prevYaw, TargetYaw) * LocalRollMultiplier;
            _localRoll = Mathf.SmoothDampAngle(_localRoll, 0f, ref _angularVelocityZ, SmoothTimeAngular);
            // Multiplies onto the rotation set above, around the local z axis, so it must come
            // after the eulerAngles assignment or it would be overwritten.
            transform.localRotation = transform.localRotation * Quaternion.AngleAxis(_localRoll, Vector3.forward);

            // Without this the same yaw change would be added to the roll again every frame.
            _prevYaw = TargetYaw;
        }

        /// <summary>
        /// Shifts the target along the horizontal part of forward by accel units; if forward is
        /// straight up or down, Normalize leaves a zero vector and nothing moves.
        /// </summary>
        public void Move(float accel)
        {
            Vector2 planeMovementDir = new Vector2(transform.forward.x, transform.forward.z);
            planeMovementDir.Normalize();

            TargetOceanPos += planeMovementDir * accel;
        }

        public void Rotate(float angularAccel)
        {
            TargetYaw += angularAccel;

            // C# % keeps the sign, so TargetYaw stays in (-360, 360); for example -370 becomes
            // -10.
            TargetYaw = TargetYaw % 360f;
        }
    }
}
