/*
 * End sector with a single down connection, plus scene references for the finish camera, the
 * character animation start point and a door. Its point is built in Init.
 */
using UnityEngine;

namespace dr {
	public class Sector_Finish : Sector {
		[System.Serializable]
		public class InspectorPoints {
			public Sector_InspectorPoint Down;
		}
		
		public InspectorPoints _Points;
		public GameObject _CameraFinishPoint;
		public TrackPoint _StartCharAnimationPoint;
		public GameObject _Door;

		Point m_downPoint;
		
		public override Point DownPoint {
			get { return m_downPoint; }
		}

		/// <summary>
		/// Falls back to Vector3.zero when no camera object is assigned, which looks the same as a
		/// real point at the origin.
		/// </summary>
		public Vector3 CameraFinishPoint { get { return _CameraFinishPoint ? _CameraFinishPoint.transform.position : Vector3.zero; } }
		public TrackPoint StartCharAnimationPoint { get { return _StartCharAnimationPoint; } }
		public GameObject Door { get { return _Door; } }

		public override Type SectorType {
			get { return Type.Finish; }
		}
		
		public override void Init() {
			m_downPoint = CreatePointFromInspector(_Points.Down);
		}
	}
}
