// Stand-in for UnityEngine (Unity 4.x): MeshFilter, the mesh of an object. `mesh` makes the filter its own copy
// of the shared mesh the first time, or a new mesh when none is assigned (as Unity does); `sharedMesh` is the asset.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		bool m_ownsMesh;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; m_ownsMesh = false; }
		}

		public Mesh mesh
		{
			get
			{
				if (m_mesh == null)
				{
					m_mesh = new Mesh();
					m_ownsMesh = true;
				}
				else if (!m_ownsMesh)
				{
					Mesh copy = (Mesh)m_mesh.CloneAsset();
					copy.name = m_mesh.name + " Instance";
					m_mesh = copy;
					m_ownsMesh = true;
				}
				return m_mesh;
			}
			set { m_mesh = value; m_ownsMesh = true; }
		}

		internal override void OnCopied(Component original)
		{
			m_ownsMesh = false;
		}
	}
}
