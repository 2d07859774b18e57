using UnityEngine;

namespace dr
{
	/// <summary>
	/// Backpack
	/// </summary>
	public class Backpack : PrefabUID
	{
	}
}
