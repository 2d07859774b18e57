/*
 * Tags a prefab with one of three medic kinds through _Type.
 */
using UnityEngine;

namespace dr
{
	/// <summary>
	/// Medic
	/// </summary>
	public class Medic : PrefabUID
	{
		public enum Type
		{
			Kit,
			FirstAidKit,
			Adrenaline,
		}

		public Type _Type;
	}
}
