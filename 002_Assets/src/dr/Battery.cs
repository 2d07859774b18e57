using UnityEngine;

namespace dr
{
	/// <summary>
	/// Battery
	/// </summary>
	public class Battery : PrefabUID
	{
	}
}
