// Stand-in for UnityEngine (Unity 4.x): Material, a shader with property values kept by name (colours and
// vectors, floats, textures); nothing is drawn. HasProperty tells whether the material holds a value of that name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader m_shader;
		int m_renderQueue = -1;		// -1: the shader's
		Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		internal Renderer m_instanceOwner;	// the renderer whose own copy this is (Renderer.material)

		internal Material()
		{
		}

		public Material(Shader shader)
		{
			m_shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			m_shader = source.m_shader;
			m_renderQueue = source.m_renderQueue;
			m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			name = source.name;
		}

		internal Shader shader { get { return m_shader; } set { m_shader = value; } }

		public Texture mainTexture
		{
			get { Texture t; return m_textures.TryGetValue("_MainTex", out t) ? t : null; }
			set { m_textures["_MainTex"] = value; }
		}

		public int renderQueue
		{
			get { return m_renderQueue >= 0 ? m_renderQueue : (m_shader != null ? m_shader.renderQueue : 2000); }
			set { m_renderQueue = value; }
		}

		/// <summary>
		/// True only for a name that has been set on this material; in Unity the shader's declared
		/// properties count even if never set.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return m_vectors.ContainsKey(propertyName) || m_floats.ContainsKey(propertyName) || m_textures.ContainsKey(propertyName);
		}

		public Color GetColor(string propertyName)
		{
			Vector4 v;
			if (!m_vectors.TryGetValue(propertyName, out v))
				return new Color(0f, 0f, 0f, 0f);
			return new Color(v.x, v.y, v.z, v.w);
		}

		public void SetColor(string propertyName, Color color)
		{
			m_vectors[propertyName] = new Vector4(color.r, color.g, color.b, color.a);
		}

		public void SetVector(string propertyName, Vector4 vector)
		{
			m_vectors[propertyName] = vector;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_floats[propertyName] = value;
		}

		internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.m_vectors = new Dictionary<string, Vector4>(m_vectors);
			copy.m_floats = new Dictionary<string, float>(m_floats);
			copy.m_textures = new Dictionary<string, Texture>(m_textures);
			copy.m_instanceOwner = null;
			return copy;
		}
	}
}
