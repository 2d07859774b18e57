using UnityEngine;

namespace dr
{
	/// <summary>
	/// FunItem (data side); one item of each type can be equipped.
	/// The visual side is the global FunItem (Resources "FunItems/<_ItemID>").
	/// </summary>
	public class FunItem : PrefabUID
	{
		/// <summary>
		/// Only one item of each type can be equipped at a time.
		/// </summary>
		public enum Type
		{
			Bracelets,
			Hat,
		}

		/// <summary>
		/// Name under the Resources path "FunItems/" that loads the visual prefab.
		/// </summary>
		public string _ItemID;
		public Type _Type;
	}
}
