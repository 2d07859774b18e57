using UnityEngine;

namespace dr
{
	/// <summary>
	/// SuitData: the player's material and the items put on his points
	/// </summary>
	public class SuitData : MonoBehaviour
	{
		/// <summary>
		/// Serializable so that the _Items array can be edited in the inspector.
		/// </summary>
		[System.Serializable]
		public class Item
		{
			public string _PointName;
			public GameObject _Item;
		}

		public Material _Material;
		public Item[] _Items;
	}
}
