using UnityEngine;

namespace dr
{
	/// <summary>
	/// Ammo
	/// </summary>
	public class Ammo : PrefabUID
	{
	}
}
