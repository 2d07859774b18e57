using UnityEngine;

namespace dr
{
	/// <summary>
	/// Suit; the global Suit_* components say which one it is.
	/// </summary>
	public class Suit : PrefabUID
	{
		public enum SuitType
		{
			Default,
			AdditionalHealth,
			MegaHealth,
			MegaReward,
			Magnet,
			QuickReload,
		}

		public string _SuitID;

		/// <summary>
		/// The base class reports Default. Subclasses override this to give their type.
		/// </summary>
		public virtual SuitType suitType { get { return SuitType.Default; } }

		//--------------------------------------------------------------------------------
		//LoadSuitData: the suit's material and items (Resources "Suits/<_SuitID>")
		//--------------------------------------------------------------------------------
		public SuitData LoadSuitData()
		{
			// An empty _SuitID gives "Suits/". Resources.Load returns null when nothing of that
			// type is found there.
			string path = "Suits/" + _SuitID;
			// global:: picks the SuitData type outside namespace dr, not dr.SuitData.
			return Resources.Load<global::SuitData>(path);
		}
	}
}
