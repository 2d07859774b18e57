/*
 * Straight sector connecting down and up; Init builds both points from inspector data, and the
 * overrides return null before Init has run.
 */
using UnityEngine;

namespace dr {
	public class Sector_Street : Sector {
		[System.Serializable]
		public class InspectorPoints {
			public Sector_InspectorPoint Down;
			public Sector_InspectorPoint Up;
		}
		
		public InspectorPoints _Points;

		Point m_downPoint;
		Point m_upPoint;
		
		public override Point DownPoint {
			get { return m_downPoint; }
		}

		public override Point UpPoint {
			get { return m_upPoint; }
		}

		public override Type SectorType {
			get { return Type.Street; }
		}
		
		public override void Init() {
			m_downPoint = CreatePointFromInspector(_Points.Down);
			m_upPoint = CreatePointFromInspector(_Points.Up);
		}
	}
}
