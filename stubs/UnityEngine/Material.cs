// Stand-in for the Unity engine (UnityEngine.Material): its properties and keywords are stored and read back.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, whose copy constructor copies every property, this stub's Material(Material)
	/// leaves mainTextureOffset and mainTextureScale at their defaults.
	/// </summary>
	public class Material : Object
	{
		Dictionary<int, object> _properties = new Dictionary<int, object>();
		HashSet<string> _keywords = new HashSet<string>();

		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			if (ReferenceEquals(source, null)) return;
			name = source.name;
			shader = source.shader;
			_properties = new Dictionary<int, object>(source._properties);
			_keywords = new HashSet<string>(source._keywords);
			renderQueue = source.renderQueue;
		}

		internal override Object cloneAsset()
		{
			Material copy = (Material)base.cloneAsset();
			copy._properties = new Dictionary<int, object>(_properties);
			copy._keywords = new HashSet<string>(_keywords);
			return copy;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public string[] shaderKeywords { get { return new List<string>(_keywords).ToArray(); } set { _keywords = new HashSet<string>(value ?? new string[0]); } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		T get<T>(int id, T fallback) { return _properties.TryGetValue(id, out object v) && v is T t ? t : fallback; }

		/// <summary>
		/// Both overloads return true for any name, unlike Unity, which returns false when the
		/// material's shader has no such property.
		/// </summary>
		public bool HasProperty(string name) { return true; }
		public bool HasProperty(int nameID) { return true; }
		public void SetFloat(string name, float value) { _properties[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { _properties[nameID] = value; }
		public float GetFloat(string name) { return get(Shader.PropertyToID(name), 0f); }
		public float GetFloat(int nameID) { return get(nameID, 0f); }
		public void SetInt(string name, int value) { SetFloat(name, value); }
		public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public int GetInt(int nameID) { return (int)GetFloat(nameID); }
		public void SetColor(string name, Color value) { _properties[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { _properties[nameID] = value; }
		public Color GetColor(string name) { return get(Shader.PropertyToID(name), Color.white); }
		public Color GetColor(int nameID) { return get(nameID, Color.white); }
		public void SetVector(string name, Vector4 value) { _properties[Shader.PropertyToID(name)] = value; }
		public void SetVector(int nameID, Vector4 value) { _properties[nameID] = value; }
		public Vector4 GetVector(string name) { return get(Shader.PropertyToID(name), Vector4.zero); }
		public Vector4 GetVector(int nameID) { return get(nameID, Vector4.zero); }
		public void SetTexture(string name, Texture value) { _properties[Shader.PropertyToID(name)] = value; }
		public void SetTexture(int nameID, Texture value) { _properties[nameID] = value; }
		public Texture GetTexture(string name) { return get<Texture>(Shader.PropertyToID(name), null); }
		public Texture GetTexture(int nameID) { return get<Texture>(nameID, null); }
		public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
		public void CopyPropertiesFromMaterial(Material mat) { _properties = new Dictionary<int, object>(mat._properties); _keywords = new HashSet<string>(mat._keywords); }
	}
}
