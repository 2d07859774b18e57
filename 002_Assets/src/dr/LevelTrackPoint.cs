/*
 * A node of a track graph: a world position, up to three successor links (left, forward and
 * right), and point and sector names. The constructor sets only the names, so the position stays
 * zero and the links stay null until ResetLevelTrackPoint or the two single setters fill them in.
 */
using UnityEngine;

namespace dr {
	public class LevelTrackPoint {

		private LevelTrackPoint m_leftPoint;
		private LevelTrackPoint m_forwardPoint;
		private LevelTrackPoint m_rightPoint;
		private Vector3 m_position = Vector3.zero;
		private string m_pointName = string.Empty;
		private string m_sectorName = string.Empty;

		public LevelTrackPoint(string pointName, string sectorName)
		{
			m_pointName = pointName;
			m_sectorName = sectorName;
		}

		public Vector3 position
		{
			get { return m_position; }
		}

		public LevelTrackPoint leftPoint
		{
			get { return m_leftPoint; }
		}

		public LevelTrackPoint forwardPoint
		{
			get { return m_forwardPoint; }
		}

		public LevelTrackPoint rightPoint
		{
			get { return m_rightPoint; }
		}

		public string pointName
		{
			get { return m_pointName; }
		}

		public string sectorName
		{
			get { return m_sectorName; }
		}

		/// <summary>
		/// Overwrites every field at once, so one instance can be reused with new links, position
		/// and names.
		/// </summary>
		public void ResetLevelTrackPoint(Vector3 pos, LevelTrackPoint left, LevelTrackPoint forward, LevelTrackPoint right, string pointName, string sectorName)
		{
			m_position = pos;
			m_leftPoint = left;
			m_forwardPoint = forward;
			m_rightPoint = right;
			m_pointName = pointName;
			m_sectorName = sectorName;
		}

		public void SetLevelTrackPointPosition(Vector3 pos)
		{
			m_position = pos;
		}

		public void SetForwardLevelTrackPoint(LevelTrackPoint forward)
		{
			m_forwardPoint = forward;
		}

	}

}
