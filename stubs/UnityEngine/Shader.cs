// Stand-in for UnityEngine (Unity 4.x): Shader. Find gives the one shader of that name (every name is found:
// there are no shader files); its render queue is Transparent (3000) when its name says so, else Geometry (2000).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		internal Shader()
		{
		}

		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			Shader shader;
			if (!s_shaders.TryGetValue(name, out shader) || !shader)
			{
				shader = new Shader();
				shader.name = name;
				s_shaders[name] = shader;
			}
			return shader;
		}

		internal int renderQueue
		{
			get { return name.Contains("Transparent") ? 3000 : 2000; }
		}
	}
}
