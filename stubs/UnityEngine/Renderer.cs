// Stand-in for UnityEngine (Unity 4.x): Renderer, the base of what draws an object (nothing is drawn): enabled,
// materials, light-probe settings and world bounds. `material` makes the renderer its own copy of the shared material
// the first time (as Unity does); `sharedMaterial` is the asset itself.
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_enabled = true;
		Material[] m_materials = new Material[0];
		Transform m_lightProbeAnchor;
		bool m_useLightProbes;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public Transform lightProbeAnchor { get { return m_lightProbeAnchor; } set { m_lightProbeAnchor = value; } }
		public bool useLightProbes { get { return m_useLightProbes; } set { m_useLightProbes = value; } }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				if (m_materials.Length == 0)
					m_materials = new Material[1];
				m_materials[0] = value;
			}
		}

		internal Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		public Material material
		{
			get
			{
				if (m_materials.Length == 0 || m_materials[0] == null)
					return null;
				m_materials[0] = Own(m_materials[0]);
				return m_materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_materials.Length; i++)
					if (m_materials[i] != null)
						m_materials[i] = Own(m_materials[i]);
				return (Material[])m_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		// this renderer's own instance of the material
		Material Own(Material m)
		{
			if ((object)m.m_instanceOwner == (object)this)
				return m;
			Material instance = new Material(m);
			instance.name = m.name + " (Instance)";
			instance.m_instanceOwner = this;
			return instance;
		}

		// the box around what it draws, in world space
		public Bounds bounds
		{
			get
			{
				Mesh mesh = DrawnMesh();
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				return Collider.WorldBox(transform, mesh.bounds);
			}
		}

		internal virtual Mesh DrawnMesh()
		{
			return null;
		}
	}
}
