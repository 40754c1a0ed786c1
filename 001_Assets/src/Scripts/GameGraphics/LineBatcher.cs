/*
 * Merges many LineData ribbons into one Mesh with one submesh per distinct Material. AddLine
 * queues each line under its material's group and adds up its vertex and index counts. Update
 * empties every queue into the next of two meshes and lines up Materials with the submesh order.
 * Because Update dequeues, lines must be added again before each Update. A group stays once
 * created, so a material keeps its submesh slot, empty on frames with no lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGraphics
{
    public sealed class LineBatcher : IDisposable
    {
        private class MaterialLinesData
        {
            public int VertsCount;
            public int ColorsCount;
            public int UvsCount;
            public int TrianglesCount;

            public Queue<LineData> Lines = new Queue<LineData>();
        }

        private class LinesData
        {
            public Material Material;
            public MaterialLinesData Data;
        }

        /// <summary>
        /// Update flips the index after filling a buffer, so this returns the mesh filled by the
        /// Update before the latest one.
        /// </summary>
        public Mesh Mesh { get { return _meshBuffer[_currentMeshIndex]; } }
        public Material[] Materials { get { return _materials; } } // submeshes materials

        private Mesh[] _meshBuffer; // double buffering
        private int _currentMeshIndex;

        private List<LinesData> _lines = new List<LinesData>(); // can be lines or lines groups (grouped lines, having same material)
        private Material[] _materials; // cached materials array (submeshes materials)

        public LineBatcher()
        {
            _meshBuffer = new Mesh[2];
            _meshBuffer[0] = new Mesh();
            _meshBuffer[1] = new Mesh();

            _materials = new Material[1];
        }

        /// <summary>
        /// Groups by Material reference with a linear search; the line's generated arrays must
        /// already be built by LineData.Update, since their lengths feed the counts used to size
        /// the mesh.
        /// </summary>
        internal void AddLine(LineData item)
        {
            MaterialLinesData found = null;
            for (int i = 0; i < _lines.Count; ++i)
            {
                LinesData group = _lines[i];

                if (group.Material == item.Material)
                {
                    found = group.Data;
                    break;
                }
            }

            if (found == null)
            {
                found = new MaterialLinesData();
                _lines.Add(new LinesData { Material = item.Material, Data = found });
            }

            found.Lines.Enqueue(item);

            found.VertsCount += item.Vertices.Length;
            found.ColorsCount += item.Colors.Length;
            found.UvsCount += item.UV.Length;
            found.TrianglesCount += item.Indices.Length;
        }

        internal void Update()
        {
            Mesh mesh = _meshBuffer[_currentMeshIndex];
            // The flip happens before filling, so the buffer being rebuilt is not the one Mesh now
            // returns.
            _currentMeshIndex = 1 - _currentMeshIndex;
            mesh.MarkDynamic();

            // One material per group, in group order, so that slot i matches submesh i.
            if (_materials.Length != _lines.Count)
            {
                Array.Resize(ref _materials, _lines.Count);
            }

            mesh.Clear();
            mesh.subMeshCount = _lines.Count;

            int verticesTotalCount = 0;
            int trianglesTotalCount = 0;
            // Only vertex and index totals size the arrays. The vertex-side counters are reset
            // here; TrianglesCount is reset only after its group's submesh array is allocated.
            foreach (LinesData group in _lines)
            {
                verticesTotalCount += group.Data.VertsCount;
                trianglesTotalCount += group.Data.TrianglesCount;

                group.Data.VertsCount = 0;
                group.Data.ColorsCount = 0;
                group.Data.UvsCount = 0;
            }
            // Every attribute array is sized by vertex count, so each line must have as many
            // normals, tangents, colors and UVs as vertices.
            Vector3[] vertices = new Vector3[verticesTotalCount];
            Vector3[] normals = new Vector3[verticesTotalCount];
            Vector4[] tangents = new Vector4[verticesTotalCount];
            Color[] colors = new Color[verticesTotalCount];
            Vector2[] uvs = new Vector2[verticesTotalCount];

            // SubMeshes of the mesh
            int[][] subMeshes = new int[_lines.Count][];

            int currVertOffset = 0;
            int currTrianglesOffset = 0;
            int currSubMeshIndex = 0;
            // Fill verts, norms, tangents, colors, uvs
            for (int groupInd = 0; groupInd < _lines.Count; ++groupInd)
            {
                LinesData group = _lines[groupInd];

                _materials[groupInd] = group.Material;

                // TrianglesCount holds the group's index count, e.g. two lines of 12 indices give
                // 24.
                int[] subMesh = new int[group.Data.TrianglesCount];
                int currIndex = 0;
                while (group.Data.Lines.Count > 0)
                {
                    LineData line = group.Data.Lines.Dequeue();
                    for (int i = 0; i < line.Vertices.Length; ++i)
                    {
                        normals[currVertOffset] = line.Normals[i];
                        tangents[currVertOffset] = line.Tangents[i];
                        colors[currVertOffset] = line.Colors[i];
                        uvs[currVertOffset] = line.UV[i];
                        vertices[currVertOffset] = line.Vertices[i];
                        ++currVertOffset;
                    }

                    for (int i = 0; i < line.Indices.Length; ++i)
                    {
                        // A line's indices start at its own vertex 0. The offset counts every
                        // vertex already written across all groups, so if an earlier line has 6
                        // vertices, index 0 of this line becomes 6.
                        subMesh[currIndex] = line.Indices[i] + currTrianglesOffset;
                        ++currIndex;
                    }

                    currTrianglesOffset += line.Vertices.Length;
                }
                subMeshes[currSubMeshIndex++] = subMesh;

                group.Data.TrianglesCount = 0;
            }

            // Vertices go in before SetTriangles because Unity rejects indices beyond the current
            // vertex count.
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.colors = colors;
            mesh.tangents = tangents;

            for (int i = 0; i < subMeshes.Length; ++i)
            {
                mesh.SetTriangles(subMeshes[i], i);
            }

            // Bounds are recomputed from the new vertices so culling matches the rebuilt geometry.
            mesh.RecalculateBounds();
        }


        public void Dispose()
        {
            for (int i = 0; i < _meshBuffer.Length; ++i)
            {
                UnityEngine.Object.Destroy(_meshBuffer[i]);
            }
        }
    }
}
