/*
 * Serializable inspector data: good and perfect zone bounds for a gesture, which GestureCircle
 * reads as fractions with -1 for an absent zone, plus RectTransform groupings.
 */
using UnityEngine;

namespace Game.Battle
{
    [System.Serializable]
    public class SuccessZones
    {
        public float goodStart;
        public float goodEnd;
        public float perfectStart;
        public float perfectEnd;
    }

    [System.Serializable]
    public class ZoneRects
    {
        public RectTransform goodRect;
        public RectTransform perfectRect;
    }

    [System.Serializable]
    public class BackgroundRects
    {
        public RectTransform leftRect;
        public RectTransform middleRect;
        public RectTransform rightRect;
    }
}
