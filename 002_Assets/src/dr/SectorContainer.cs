/*
 * Inspector-facing catalogue of sector prefabs grouped by kind. The nested abstract Sector, which
 * is separate from dr.Sector, pairs a weight with a prefab. Each subclass declares a field of one
 * specific DSector subtype, so the inspector only accepts a prefab of the matching kind.
 * SectorPrefab returns that field as the common DSector type. There is one array per kind, while
 * the finish prefab is a single reference with no weight.
 */
using UnityEngine;
using System;

namespace dr
{
    public class SectorContainer : MonoBehaviour
    {
        [Serializable]
        public abstract class Sector
        {
            public float _Weight;
            /// <summary>
            /// Each subclass returns its own typed _Sector field here, so callers can handle every
            /// kind the same way.
            /// </summary>
            public abstract         DSector      SectorPrefab { get; }
            public float            Weight       { get { return _Weight;  } }
        }
    
        [Serializable] public class Street    : Sector
        {
            public DSector_Street _Sector;
            public override DSector SectorPrefab { get { return _Sector; } }
        }
    
        [Serializable] public class LeftTurn  : Sector
        {
            public DSector_LeftTurn _Sector;
            public override DSector SectorPrefab { get { return _Sector; } }
        }
    
        [Serializable] public class RightTurn : Sector
        {
            public DSector_RightTurn _Sector; 
            public override DSector SectorPrefab { get { return _Sector; } }
        }
    
        [Serializable] public class Crossroads: Sector
        {
            public DSector_Crossroads _Sector; 
            public override DSector SectorPrefab { get { return _Sector; } }
        }
    
        [Serializable] public class TJunction : Sector
        {
            public DSector_TJunction _Sector; 
            public override DSector SectorPrefab { get { return _Sector; } }
        }
    
        public Street[]             _StreetSectors;
        public LeftTurn[]           _LeftTurnSectors;
        public RightTurn[]          _RightTurnSectors;
        public Crossroads[]         _CrossroadsSectors;
        public TJunction[]          _T_JunctionSectors;
        /// <summary>
        /// Unlike the other kinds, this is a single prefab with no weight attached.
        /// </summary>
        public DSector_Finish       _FinishSector;
    
    }
}
