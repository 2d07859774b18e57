/*
 * Scene-placed track node whose links are set in the inspector, exposing them and its transform
 * position under LevelTrackPoint's property names.
 */
using UnityEngine;

namespace dr {
	public class TrackPoint : MonoBehaviour {

		public TrackPoint LeftPoint;
		public TrackPoint ForwardPoint;
		public TrackPoint RightPoint;

		public Vector3 position
		{
			get { return transform.position; }
		}

		public TrackPoint leftPoint
		{
			get { return LeftPoint; }
		}

		public TrackPoint forwardPoint
		{
			get { return ForwardPoint; }
		}

		public TrackPoint rightPoint
		{
			get { return RightPoint; }
		}

	}

}
