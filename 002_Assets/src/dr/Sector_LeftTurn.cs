/*
 * Turn sector connecting down and left; Init builds both points from inspector data, and the
 * overrides return null before Init has run.
 */
using UnityEngine;

namespace dr {
	public class Sector_LeftTurn : Sector {
		[System.Serializable]
		public class InspectorPoints {
			public Sector_InspectorPoint Down;
			public Sector_InspectorPoint Left;
		}
		
		public InspectorPoints _Points;
		
		Point m_downPoint;
		Point m_leftPoint;
		
		public override Point DownPoint {
			get { return m_downPoint; }
		}

		public override Point LeftPoint {
			get { return m_leftPoint; }
		}

		public override Type SectorType {
			get { return Type.LeftTurn; }
		}

		public override void Init() {
			m_downPoint = CreatePointFromInspector(_Points.Down);
			m_leftPoint = CreatePointFromInspector(_Points.Left);
		}
	}
}
