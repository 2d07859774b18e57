// Stand-in for UnityEngine (Unity 4.x): Mesh, geometry held as data (vertices, uv, triangles per sub-mesh, bone
// weights) with bounds computed from the vertices. The getters return copies, as Unity's do.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		BoneWeight[] m_boneWeights = new BoneWeight[0];
		List<int[]> m_subMeshes = new List<int[]> { new int[0] };
		Bounds m_bounds;

		public Mesh()
		{
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set
			{
				m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();	// Unity updates the bounds when the vertices are assigned
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public BoneWeight[] boneWeights
		{
			get { return (BoneWeight[])m_boneWeights.Clone(); }
			// This setter, the triangles setter and all of bounds are internal here, so scripts
			// cannot assign them or read bounds; Unity allows both.
			internal set { m_boneWeights = value != null ? (BoneWeight[])value.Clone() : new BoneWeight[0]; }
		}

		// all sub-meshes' triangles, one after the other
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] t in m_subMeshes)
					all.AddRange(t);
				return all.ToArray();
			}
			internal set
			{
				m_subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
			}
		}

		public int subMeshCount
		{
			get { return m_subMeshes.Count; }
			set
			{
				while (m_subMeshes.Count < value)
					m_subMeshes.Add(new int[0]);
				if (value >= 0 && m_subMeshes.Count > value)
					m_subMeshes.RemoveRange(value, m_subMeshes.Count - value);
			}
		}

		internal Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		/// <summary>
		/// No check that the count is a multiple of 3 or that indices lie within the vertices;
		/// Unity logs an error for either.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= m_subMeshes.Count)
			{
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			m_subMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
		}

		public void Clear(bool keepVertexLayout)
		{
			m_vertices = new Vector3[0];
			m_uv = new Vector2[0];
			m_boneWeights = new BoneWeight[0];
			m_subMeshes = new List<int[]> { new int[0] };
			m_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				m_bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_vertices[0], Vector3.zero);
			for (int i = 1; i < m_vertices.Length; i++)
				b.Encapsulate(m_vertices[i]);
			m_bounds = b;
		}

		internal override Object CloneAsset()
		{
			Mesh copy = (Mesh)base.CloneAsset();
			copy.m_subMeshes = new List<int[]>();
			foreach (int[] t in m_subMeshes)
				copy.m_subMeshes.Add((int[])t.Clone());
			return copy;
		}
	}
}
