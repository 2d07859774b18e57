/*
 * Builds the catalog of usable sectors. Init resolves each container entry to the child of the
 * sector-prefabs object with the prefab's name and takes its typed Sector component. It calls that
 * component's Init and keeps it only if every required connection point is complete. Kept sectors
 * are paired with the entry's weight; lookup and validation failures are logged and dropped.
 * CheckSector reads m_sectorPrefabs, so Init assigns it before building any list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dr {
	public class Sectors {
		/// <summary>
		/// A validated sector paired with the weight copied from its container entry.
		/// </summary>
		public struct SectorData {
			public Sector sector;
			public float weight;
		}
		
		SectorData[] m_crossroads;
		SectorData[] m_tJunctions;
		SectorData[] m_leftTurns;
		SectorData[] m_rightTurns;
		SectorData[] m_streets;
		Sector_Finish m_finish;

		GameObject m_sectorPrefabs;
		
		public SectorData[] Crossroads { get { return m_crossroads; } }
		public SectorData[] T_Junctions { get { return m_tJunctions; } }
		public SectorData[] LeftTurns { get { return m_leftTurns; } }
		public SectorData[] RightTurns { get { return m_rightTurns; } }
		public SectorData[] Streets { get { return m_streets; } }
		public Sector_Finish Finish { get { return m_finish; } }

		public void Init(SectorContainer sectorContainer, GameObject sectorPrefabs) {
			// If either argument is missing nothing is assigned, so all arrays stay null rather
			// than empty.
			if(!sectorContainer || !sectorPrefabs) return;

			m_sectorPrefabs = sectorPrefabs;

			// Flag order is down, up, left, right, and each type requires exactly the sides it
			// overrides; the finish requires only down.
			m_crossroads = GetValidSectors<Sector_Crossroads,SectorContainer.Crossroads>(sectorContainer._CrossroadsSectors, true,true,true,true);
			m_tJunctions = GetValidSectors<Sector_TJunction,SectorContainer.TJunction>(sectorContainer._T_JunctionSectors, true,false,true,true);
			m_leftTurns = GetValidSectors<Sector_LeftTurn,SectorContainer.LeftTurn>(sectorContainer._LeftTurnSectors, true,false,true,false);
			m_rightTurns = GetValidSectors<Sector_RightTurn,SectorContainer.RightTurn>(sectorContainer._RightTurnSectors, true,false,false,true);
			m_streets = GetValidSectors<Sector_Street,SectorContainer.Street>(sectorContainer._StreetSectors, true,true,false,false);
			m_finish = CheckSector<Sector_Finish>(sectorContainer._FinishSector, true,false,false,false);
		}

		SectorData[] GetValidSectors<T,DT>(DT[] sectors, bool down, bool up, bool left, bool right) where T : Sector where DT : SectorContainer.Sector {
			var resultSectors = new List<SectorData>();
			if(sectors == null) return resultSectors.ToArray();
			for(int i=0; i<sectors.Length; ++i) {
				var sector = sectors[i];
				var ds = sector.SectorPrefab;
				// Entries with no prefab are skipped silently, while failed lookups are logged by
				// CheckSector.
				if(!ds) continue;
				
				var s = CheckSector<T>(ds, down, up, left, right);
				if(!s) continue;
				
				SectorData data;
				data.sector = s;
				data.weight = sector.Weight;
				resultSectors.Add(data);
			}
			return resultSectors.ToArray();
		}
		
		/// <summary>
		/// Finds the runtime sector by the DSector's name under m_sectorPrefabs and returns null,
		/// after logging, if the child or its T component is missing.
		/// </summary>
		T CheckSector<T>(DSector ds, bool down, bool up, bool left, bool right) where T : Sector {
			if(!ds) return null;
			
			var trans = m_sectorPrefabs.transform.FindChild(ds.name);
			if(!trans) {
				Log.Error("sector " + ds.name + " not found");
				return null;
			}
			var result = trans.GetComponent<T>();
			
			if(result == null) {
				Log.Error("invalid sector " + ds.name);
				return null;
			}

			// Points are created in Init, so it must run before the checks or every point reads as
			// null.
			result.Init();
			
			if(down && !CheckSectorPoint(result.DownPoint, result, "down")) return null;
			if(up && !CheckSectorPoint(result.UpPoint, result, "up")) return null;
			if(left && !CheckSectorPoint(result.LeftPoint, result, "left")) return null;
			if(right && !CheckSectorPoint(result.RightPoint, result, "right")) return null;
			
			return result;
		}
		
		/// <summary>
		/// Reports the first missing part (the point itself, then its connection point, then its
		/// track point) and returns false.
		/// </summary>
		protected static bool CheckSectorPoint(Sector.Point p, Sector sector, string pointName) {
			if(p == null) {
				Log.Error(pointName + " sector point is empty. sector=" + sector.name + " type=" + sector.SectorType);
				return false;
			}
			if(p.connectionPoint == null) {
			 	Log.Error("sector point " + pointName + " has empty connection point. sector=" + sector.name + " type=" + sector.SectorType);
				return false;
			}
			if(p.trackPoint == null) {
				Log.Error("sector point " + pointName + " has empty track point. sector=" + sector.name + " type=" + sector.SectorType);
				return false;
			}
			return true;
		}
	}
}
