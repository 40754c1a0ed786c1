/*
 * Draws a fading trail behind a moving Position through a LineData. Line.Points holds the trail
 * points oldest first, then one head point that follows Position. Start adds the first trail point
 * and the head, and PreWarm can lay a straight trail back along Forward. Update adds a point once
 * the head is SectionLength past the newest one, ages all trail points, removes expired ones, and
 * fades color and width by age. With IsUseUVWorldScale, it also moves the UV offset and tiling so
 * the texture keeps world scale. Line and LifetimeColor must be set before Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameGraphics
{
    [System.Serializable]
    public class WaterDrop
    {
        /// <summary>
        /// Point is the same object held in Line.Points, so changing it here changes the drawn
        /// line.
        /// </summary>
        private class TrailPoint
        {
            public float Lifetime;
            public LineData.Point Point;
        }

        public LineData Line;
        public Vector3 Position;
        public float Rotation;
        public float Lifetime;
        public float Timer;
        public float Speed;

        public float RotationFreq;
        public float RotationAmp;
        public float CurrentRotation;
        public float RotationTimer;

        private List<TrailPoint> _points = new List<TrailPoint>();
        private Vector3 _lastPos;
        public Vector3 Forward;

        public float PointLifetime = 1f;
        public float SectionLength = 1f;
        public float StartWidth = 1f;
        public float EndWidth;
        public Gradient LifetimeColor;

        public bool IsUseUVWorldScale;
        public float UVWorldScale = 1f;

        public float PreWarmLength;

        public void Start()
        {
            _lastPos = Position;

            TrailPoint firstPoint = new TrailPoint();
            firstPoint.Point = new LineData.Point(Position, LifetimeColor.Evaluate(0f), StartWidth);
            _points.Add(firstPoint);

            Line.Points.Add(firstPoint.Point);
            // The head is not in _points, so it is never aged or removed.
            Line.Points.Add(new LineData.Point(Position, LifetimeColor.Evaluate(0f), StartWidth));

            if (PreWarmLength > 0f)
            {
                PreWarm();
            }
        }

        private void PreWarm()
        {
            float length = PreWarmLength;
            // The first point moves to the far end of the prewarm length with an age just under
            // PointLifetime, so it expires first.
            _lastPos = Position - Forward * length;
            _points[0].Point.Position = _lastPos;
            _points[0].Lifetime = PointLifetime - 0.001f;
            while (length > 0)
            {
                // With PreWarmLength 2.5 and SectionLength 1, points land 1.5, 0.5 and 0 back,
                // aged 0.6, 0.2 and 0 times PointLifetime.
                length -= SectionLength;
                if (length < 0)
                {
                    length = 0;
                }

                Vector3 pos = Position - Forward * length;

                float lerp = Mathf.Clamp01(length / PreWarmLength);

                TrailPoint point = new TrailPoint();
                point.Lifetime = PointLifetime * lerp;
                point.Point = new LineData.Point(pos, LifetimeColor.Evaluate(0f), StartWidth);
                _points.Add(point);

                // Inserting before the last entry keeps the head last.
                Line.Points.Insert(Line.Points.Count - 1, point.Point);

                _lastPos = pos;
            }
        }

        public void Update()
        {
            if (_lastPos != Position)
            {
                // Count-2 is the newest trail point; the new point goes at last frame's position,
                // not the current one.
                LineData.Point prevPoint = Line.Points[Line.Points.Count - 2];
                if (Vector3.Distance(prevPoint.Position, Position) >= SectionLength)
                {
                    TrailPoint point = new TrailPoint();
                    point.Point = new LineData.Point(_lastPos, LifetimeColor.Evaluate(0f), StartWidth);
                    _points.Add(point);

                    Line.Points.Insert(Line.Points.Count - 1, point.Point);
                }

                _lastPos = Position;

                LineData.Point lastPoint = Line.Points[Line.Points.Count - 1];
                lastPoint.Position = Position;
            }

            float currLength = 0f;

            for (int i = 0; i < _points.Count; ++i)
            {
                TrailPoint point = _points[i];
                point.Lifetime += Time.deltaTime;
                // When a point expires, its older neighbour is removed rather than the point
                // itself, so the newest trail point stays. Stepping i back keeps this point's fade
                // update in this pass, and it is not aged again.
                if (point.Lifetime >= PointLifetime && i > 0)
                {
                    TrailPoint prevPoint = _points[i - 1];

                    _points.RemoveAt(i - 1);
                    Line.Points.Remove(prevPoint.Point);

                    if (IsUseUVWorldScale)
                    {
                        // Moves the texture by the removed segment's length so it does not slide
                        // along the remaining trail.
                        Line.Offset.x += Vector3.Distance(prevPoint.Point.Position, point.Point.Position) / UVWorldScale;
                    }
                    --i;
                }

                if (IsUseUVWorldScale && i > 0)
                {
                    // Line.Points shares order with _points up to the head, so index i names the
                    // same point in both.
                    currLength += Vector3.Distance(Line.Points[i].Position, Line.Points[i - 1].Position);
                }

                float t = Mathf.Clamp01(point.Lifetime / PointLifetime);
                point.Point.Color = LifetimeColor.Evaluate(t);
                point.Point.Width = Mathf.Lerp(StartWidth, EndWidth, t);
            }

            if (IsUseUVWorldScale)
            {
                // Adds the stretch from the newest trail point to the head; 6 units at
                // UVWorldScale 2 gives tiling 3.
                currLength += Vector3.Distance(Position, _points[_points.Count - 1].Point.Position);
                Line.Tiling.x = currLength / UVWorldScale;
            }
        }
    }
}
