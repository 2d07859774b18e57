/*
 * Turn sector connecting down and right; Init builds both points from inspector data, and the
 * overrides return null before Init has run.
 */
using UnityEngine;

namespace dr {
	public class Sector_RightTurn : Sector {
		[System.Serializable]
		public class InspectorPoints {
			public Sector_InspectorPoint Down;
			public Sector_InspectorPoint Right;
		}
		
		public InspectorPoints _Points;

		Point m_downPoint;
		Point m_rightPoint;
		
		public override Point DownPoint {
			get { return m_downPoint; }
		}

		public override Point RightPoint {
			get { return m_rightPoint; }
		}

		public override Type SectorType {
			get { return Type.RightTurn; }
		}
		
		public override void Init() {
			m_downPoint = CreatePointFromInspector(_Points.Down);
			m_rightPoint = CreatePointFromInspector(_Points.Right);
		}
	}
}
