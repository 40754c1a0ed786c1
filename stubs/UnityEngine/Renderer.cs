// Stand-in for the Unity engine (renderers and meshes): their values are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _materials = new Material[0];

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Always false in this stub, since nothing is drawn; in Unity it is true while any camera
		/// renders this renderer.
		/// </summary>
		public bool isVisible { get { return false; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public bool receiveShadows { get; set; }
		/// <summary>
		/// A box of zero size at the transform's position in this stub; Unity gives the world-space
		/// box around what the renderer draws.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
		}

		public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); } }

		// As Unity: reading material gives this renderer its own copy.
		public Material material
		{
			get
			{
				if (_materials.Length == 0 || ReferenceEquals(_materials[0], null)) sharedMaterial = new Material { name = name };
				else if (!_instanced.Contains(0)) { _materials[0] = new Material(_materials[0]) { name = _materials[0].name + " (Instance)" }; }
				_instanced.Add(0);
				return _materials[0];
			}
			set { sharedMaterial = value; _instanced.Add(0); }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < _materials.Length; i++)
					if (!_instanced.Contains(i) && !ReferenceEquals(_materials[i], null)) { _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" }; _instanced.Add(i); }
				return (Material[])_materials.Clone();
			}
			set { sharedMaterials = value; for (int i = 0; i < _materials.Length; i++) _instanced.Add(i); }
		}

		HashSet<int> _instanced = new HashSet<int>();
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public void SetBlendShapeWeight(int index, float value) { _weights[index] = value; }
		public float GetBlendShapeWeight(int index) { return _weights.TryGetValue(index, out float v) ? v : 0f; }
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public bool emitting { get; set; } = true;
		/// <summary>
		/// Does nothing here, since no trail points are kept; Unity removes every point of the
		/// trail.
		/// </summary>
		public void Clear() { }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] _positions = new Vector3[0];
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public int positionCount { get { return _positions.Length; } set { Array.Resize(ref _positions, value); } }
		public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
		public Vector3 GetPosition(int index) { return _positions[index]; }
		public void SetPositions(Vector3[] positions) { _positions = (Vector3[])positions.Clone(); }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { if (ReferenceEquals(sharedMesh, null)) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object
	{
		readonly List<int[]> _subMeshes = new List<int[]> { new int[0] };
		readonly List<string> _blendShapes = new List<string>();

		/// <summary>
		/// Each array property of this stub hands back the stored array itself, so writing into the
		/// result changes the mesh; Unity returns a copy.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get { return _subMeshes[0]; } set { _subMeshes[0] = value ?? new int[0]; } }
		public int vertexCount { get { return vertices.Length; } }
		public Bounds bounds { get; set; }
		public int blendShapeCount { get { return _blendShapes.Count; } }

		public int subMeshCount
		{
			get { return _subMeshes.Count; }
			set { while (_subMeshes.Count < value) _subMeshes.Add(new int[0]); while (_subMeshes.Count > Math.Max(1, value)) _subMeshes.RemoveAt(_subMeshes.Count - 1); }
		}

		public string GetBlendShapeName(int shapeIndex) { return _blendShapes[shapeIndex]; }
		public int GetBlendShapeIndex(string blendShapeName) { return _blendShapes.IndexOf(blendShapeName); }
		public void SetTriangles(int[] triangles, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); _subMeshes[submesh] = triangles ?? new int[0]; }
		public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles?.ToArray(), submesh); }
		public int[] GetTriangles(int submesh) { return _subMeshes[submesh]; }
		public void MarkDynamic() { }
		/// <summary>
		/// Does nothing in this stub, so normals stay as last set; Unity recomputes them from the
		/// triangles and vertices.
		/// </summary>
		public void RecalculateNormals() { }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			bounds = b;
		}
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; _subMeshes.Clear(); _subMeshes.Add(new int[0]); }
		public void Clear(bool keepVertexLayout) { Clear(); }
	}

	public static class StaticBatchingUtility
	{
		/// <summary>
		/// Does nothing here; Unity combines the children's meshes for static batching.
		/// </summary>
		public static void Combine(GameObject staticBatchRoot) { }
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = Color.gray;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color ambientLight { get; set; }
		public static Material skybox { get; set; }
	}

	public sealed class LightProbes : Object { }

	public static class LightmapSettings
	{
		public static LightProbes lightProbes { get; set; }
	}
}
