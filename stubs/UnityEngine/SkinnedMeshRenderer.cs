// Stand-in for UnityEngine (Unity 4.x): SkinnedMeshRenderer, a mesh deformed by bones (held, nothing is drawn).
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's, this one has no updateWhenOffscreen or localBounds.
	/// </summary>
	public class SkinnedMeshRenderer : Renderer
	{
		Transform[] m_bones = new Transform[0];
		SkinQuality m_quality;
		Mesh m_sharedMesh;

		public Transform[] bones
		{
			get { return (Transform[])m_bones.Clone(); }
			set { m_bones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
		}

		public SkinQuality quality { get { return m_quality; } set { m_quality = value; } }
		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; } }

		internal override Mesh DrawnMesh()
		{
			return m_sharedMesh;
		}
	}
}
