// Stand-in for UnityEngine (Unity 4.x): Bounds, an axis-aligned box (center and extents).
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, where extents, SetMinMax, Encapsulate(Vector3) and Intersects are public, this
	/// stub makes them internal, so game code can reach only the other members.
	/// </summary>
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		internal Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		internal void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		internal void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.m_Extents);
			Encapsulate(bounds.center + bounds.m_Extents);
		}

		// grows the size by amount (the extents by half of it)
		public void Expand(Vector3 amount)
		{
			m_Extents += amount * 0.5f;
		}

		// squared distance from point to the box (0 inside)
		public float SqrDistance(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			float sqr = 0f;
			for (int i = 0; i < 3; i++)
			{
				float d = 0f;
				if (point[i] < lo[i]) d = lo[i] - point[i];
				else if (point[i] > hi[i]) d = point[i] - hi[i];
				sqr += d * d;
			}
			return sqr;
		}

		internal bool Intersects(Bounds other)
		{
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}

		public override string ToString()
		{
			return "Center: " + m_Center + ", Extents: " + m_Extents;
		}
	}
}
