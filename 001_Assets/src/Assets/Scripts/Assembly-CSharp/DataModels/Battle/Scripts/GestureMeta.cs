/*
 * Serializable gesture settings: name, scale, screen position, duration, acceleration power and a
 * time-source flag. GestureChangedMeta adds four flags for which settings changed. It can be built
 * from a GestureMeta by copying every base field. Scale defaults to (1,1,1).
 */
using System;
using UnityEngine;

namespace Data.Battle
{
    [Serializable]
    public class GestureMeta
    {
        public string gestureName;
        public Vector3 gestureScale = new Vector3(1,1,1);
        public Vector2 gesturePosition = new Vector2();
        public float gestureDuration;
        public int accelerationPow;
        public bool useUnityTime;
    }

    [Serializable]
    public class GestureChangedMeta : GestureMeta
    {
        public bool positionChanged;
        public bool scaleChanged;
        public bool durationChanged;
        public bool accelerationChanged;

        public GestureChangedMeta() { }
        /// <summary>
        /// Vector2 and Vector3 are structs, so the position and scale are copied by value. All four
        /// changed flags start false here.
        /// </summary>
        public GestureChangedMeta(GestureMeta gesture)
        {
            gestureName = gesture.gestureName;
            gesturePosition = gesture.gesturePosition;
            gestureScale = gesture.gestureScale;
            gestureDuration = gesture.gestureDuration;
            accelerationPow = gesture.accelerationPow;
            useUnityTime = gesture.useUnityTime;
        }
    }
}
