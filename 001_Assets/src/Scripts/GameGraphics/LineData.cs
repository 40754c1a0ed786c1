/*
 * Turns a list of points into a flat ribbon for LineBatcher. Each point gets WidthSplits+1
 * vertices spread across its width, sideways to the line and facing the main camera, or Up when
 * not camera-oriented or no main camera exists. UVs run along the line by travelled length, scaled
 * to 0..1, then tiled and offset. Indices are rebuilt only when the vertex count changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGraphics
{
    [Serializable]
    public class LineData
    {
        /// <summary>
        /// Upper bound applied to WidthSplits on every Update.
        /// </summary>
        internal const int MAX_WIDTH_SPLITS = 16;

        /// <summary>
        /// Point of the line.
        /// The whole line is consisted of points, that present key points of line.
        /// </summary>
        [Serializable]
        public class Point
        {
            public Vector3 Position;
            public Color Color = Color.white;
            public float Width = 1f;

            public Point(Vector3 position, Color color, float width)
            {
                this.Position = position;
                this.Color = color;
                this.Width = width;
            }
        }


        // generated data
        internal Vector3[] Vertices;
        internal Vector2[] UV;
        internal Vector3[] Normals;
        internal Vector4[] Tangents;
        internal Color[] Colors;
        internal int[] Indices;

        // line properties
        public List<Point> Points = new List<Point>(); // list of points
        public Material Material;
        public Vector2 Offset;
        public Vector2 Tiling = Vector2.one;
        public int WidthSplits = 1; // Segments count on width axis
        public bool IsCameraOriented = true;
        public Vector3 Up;

        public LineData()
        {
            Vertices = new Vector3[0];
            UV = new Vector2[0];
            Colors = new Color[0];
            Tangents = new Vector4[0];
            Indices = new int[0];
        }

        internal void Update()
        {
            // The clamp is written back to the field, so a value of 0 becomes 1.
            WidthSplits = Mathf.Clamp(WidthSplits, 1, MAX_WIDTH_SPLITS);

            // With fewer than two points there is no direction, and the arrays keep their last
            // contents.
            if (Points.Count < 2)
            {
                return;
            }

            bool isGenerateIndices = false;
            // For example 3 points with 2 splits give 9 vertices and (3-1)*2*2*3 = 24 indices, two
            // triangles per quad.
            int vertsCount = Points.Count * (WidthSplits + 1);
            if (Vertices.Length != vertsCount)
            {
                Array.Resize(ref Vertices, vertsCount);
                Array.Resize(ref UV, vertsCount);
                Array.Resize(ref Normals, vertsCount);
                Array.Resize(ref Tangents, vertsCount);
                Array.Resize(ref Colors, vertsCount);
                Array.Resize(ref Indices, (Points.Count - 1) * WidthSplits * 2 * 3);

                isGenerateIndices = true;
            }

            float uvVertAxis = 0;
            Vector3 toPrevPoint, rightVec;
            Vector3 cameraDir = Up;
            Camera cam = Camera.main;
            for (int i = 0; i < Points.Count; ++i)
            {
                int offset = i * (WidthSplits + 1);

                if (i > 0)
                {
                    // Points toward the previous point, adding its distance to the running UV
                    // length; the first point has no predecessor and uses the direction away from
                    // the second, which faces the same way.
                    toPrevPoint = (Points[i - 1].Position - Points[i].Position);
                    uvVertAxis += toPrevPoint.magnitude;
                }
                else
                {
                    toPrevPoint = (Points[i].Position - Points[i + 1].Position);
                }
                toPrevPoint.Normalize();

                if (IsCameraOriented && cam != null)
                {
                    cameraDir = cam.transform.position - Points[i].Position;
                    cameraDir.Normalize();
                }

                // With unit inputs this vector's length is the sine of the angle between line and
                // view, so the half-width below shrinks as the line points at the camera.
                rightVec = Vector3.Cross(toPrevPoint, cameraDir);

                Vector3 posLeft = Points[i].Position + rightVec * (Points[i].Width * 0.5f);
                Vector3 posRight = Points[i].Position - rightVec * (Points[i].Width * 0.5f);
                for (int j = 0; j < WidthSplits + 1; ++j)
                {
                    // With 2 splits the columns sit at 0, 0.5 and 1 across the width, which is
                    // also the V coordinate.
                    float lerp = (float)j / (float)WidthSplits;

                    Vertices[offset + j] = Vector3.Lerp(posLeft, posRight, lerp);
                    UV[offset + j] = new Vector2(uvVertAxis, (float)j / (float)WidthSplits);
                    Normals[offset + j] = cameraDir;
                    // Implicit Vector3 to Vector4 conversion leaves w as 0.
                    Tangents[offset + j] = rightVec;
                    Colors[offset + j] = Points[i].Color;
                }
            }

            for (int i = 0; i < Points.Count; ++i)
            {
                int offset = i * (WidthSplits + 1);
                for (int j = 0; j < WidthSplits + 1; ++j)
                {
                    Vector2 currUV = UV[offset + j];
                    // Turns travelled length into 0..1 along the line; the last row is forced to
                    // exactly 1. If total length is zero, 0/0 gives NaN for the other rows.
                    currUV.x /= uvVertAxis;
                    if (i == Points.Count - 1)
                        currUV.x = 1f;
                    // For example x 0.5 with Tiling.x 2 and Offset.x 0.25 gives 1.25.
                    currUV = new Vector2(currUV.x * Tiling.x, currUV.y * Tiling.y) + Offset;
                    UV[offset + j] = currUV;
                }
            }

            // Calculate indices
            if (isGenerateIndices)
            {
                int currInd = 0;
                for (int i = 0; i < Points.Count - 1; ++i)
                {
                    for (int j = 0; j < WidthSplits; ++j)
                    {
                        // Each quad between row i and i+1, columns j and j+1, becomes two
                        // triangles sharing the diagonal from (i, j+1) to (i+1, j).
                        Indices[currInd] = i * (WidthSplits + 1) + j;
                        ++currInd;
                        Indices[currInd] = (i + 1) * (WidthSplits + 1) + j;
                        ++currInd;
                        Indices[currInd] = i * (WidthSplits + 1) + j + 1;
                        ++currInd;

                        Indices[currInd] = i * (WidthSplits + 1) + j + 1;
                        ++currInd;
                        Indices[currInd] = (i + 1) * (WidthSplits + 1) + j;
                        ++currInd;
                        Indices[currInd] = (i + 1) * (WidthSplits + 1) + j + 1;
                        ++currInd;
                    }
                }
            }
        }
    }
}
