/*
 * Three-way sector connecting down, left and right, with no up point. This matches Sectors
 * requiring up = false for T-junctions. Init builds the points, which stay null until it runs.
 */
using UnityEngine;

namespace dr {
	public class Sector_TJunction : Sector {
		[System.Serializable]
		public class InspectorPoints {
			public Sector_InspectorPoint Down;
			public Sector_InspectorPoint Left;
			public Sector_InspectorPoint Right;
		}
		
		public InspectorPoints _Points;

		Point m_downPoint;
		Point m_leftPoint;
		Point m_rightPoint;
		
		public override Point DownPoint {
			get { return m_downPoint; }
		}

		public override Point LeftPoint {
			get { return m_leftPoint; }
		}

		public override Point RightPoint {
			get { return m_rightPoint; }
		}

		public override Type SectorType {
			get { return Type.TJunction; }
		}

		public override void Init() {
			m_downPoint = CreatePointFromInspector(_Points.Down);
			m_leftPoint = CreatePointFromInspector(_Points.Left);
			m_rightPoint = CreatePointFromInspector(_Points.Right);
		}
	}
}
