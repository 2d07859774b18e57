// Stand-in for UnityEngine (Unity 4.x): BoneWeight, the skinning weight of one mesh vertex.
namespace UnityEngine
{
	public struct BoneWeight
	{
		int m_BoneIndex0, m_BoneIndex1, m_BoneIndex2, m_BoneIndex3;
		float m_Weight0, m_Weight1, m_Weight2, m_Weight3;

		public int boneIndex0 { get { return m_BoneIndex0; } set { m_BoneIndex0 = value; } }
		public float weight0 { get { return m_Weight0; } set { m_Weight0 = value; } }
		public int boneIndex1 { get { return m_BoneIndex1; } set { m_BoneIndex1 = value; } }
		public float weight1 { get { return m_Weight1; } set { m_Weight1 = value; } }
		public int boneIndex2 { get { return m_BoneIndex2; } set { m_BoneIndex2 = value; } }
		public float weight2 { get { return m_Weight2; } set { m_Weight2 = value; } }
		public int boneIndex3 { get { return m_BoneIndex3; } set { m_BoneIndex3 = value; } }
		public float weight3 { get { return m_Weight3; } set { m_Weight3 = value; } }
	}
}
