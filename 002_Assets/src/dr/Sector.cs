/*
 * Base component for a placed track sector. It exposes four directional connection points, which
 * return null here and can be overridden by subtypes. It also carries a prepared-sector reference
 * and an untyped description, both assigned from outside through setters. Subtypes can build their
 * points from inspector-filled pairs with CreatePointFromInspector.
 */
using System;
using UnityEngine;

namespace dr
{
    /// <summary>
    /// Pair of scene references set in the inspector and turned into a Point by
    /// CreatePointFromInspector.
    /// </summary>
    [Serializable]
    public class Sector_InspectorPoint
    {
        public SectorConnectionPoint connectionPoint;
        public TrackPoint            trackPoint;
    }

    public class Sector : MonoBehaviour
    {
        public class Point
        {
            public SectorConnectionPoint    connectionPoint;
            public TrackPoint               trackPoint;
        }

        public virtual Point DownPoint  { get { return null; } }
        public virtual Point UpPoint    { get { return null; } }
        public virtual Point LeftPoint  { get { return null; } }
        public virtual Point RightPoint { get { return null; } }

        /// <summary>
        /// Serialized but hidden from the inspector, so a value set through SetPreparedSector is
        /// saved with the object.
        /// </summary>
        [HideInInspector][SerializeField]
        private SectorPrepared      m_preparedSector;
        public  SectorPrepared      PreparedSector { get { return m_preparedSector;  } }

        private object m_sectorDesc;
        public enum Type
        {
            Street,
            LeftTurn,
            RightTurn,
            Crossroads,
            TJunction,
            Finish,
            /// <summary>
            /// _Count is 6, which is the number of members before it. None comes after it and is
            /// the value the base SectorType returns.
            /// </summary>
            _Count,
            None
        };
        public object sectorDesc    { get { return m_sectorDesc; } }
        public virtual void         Init()              { }
        public virtual Type         SectorType          { get { return Type.None; } }

        /// <summary>
        /// Returns null and logs an error if the pair, or either of its references, is missing.
        /// Otherwise it copies both references into a new Point.
        /// </summary>
        protected static Point CreatePointFromInspector(Sector_InspectorPoint ip)
        {
            if(ip==null || ip.connectionPoint==null || ip.trackPoint==null)
            {
                DR_LOG.Error("unable to create sector point ");
                return null;
            }
            return new Point(){connectionPoint=ip.connectionPoint, trackPoint=ip.trackPoint};
        }

        public void SetSectorDesc   (object o)      { m_sectorDesc = o; }
        public void SetPreparedSector(SectorPrepared s) { m_preparedSector=s; }
    }
}
