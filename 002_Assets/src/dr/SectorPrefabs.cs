/*
 * Inspector holder for a line count, a line spacing and the prepared-sector prefab used with them.
 */
using UnityEngine;

namespace dr {
	public class SectorPrefabs : MonoBehaviour {
		public int _LineCount;
		public float _LineDistance;
		
		public SectorPrepared _PreparedSectorPrefab;
	}
}
