using UnityEngine;

namespace dr
{
	/// <summary>
	/// Grenade (the global Grenade adds the behaviour)
	/// </summary>
	public class Grenade : PrefabUID
	{
	}
}
