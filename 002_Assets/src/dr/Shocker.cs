using UnityEngine;

namespace dr
{
	/// <summary>
	/// Shocker: bracelets that discharge into the zombies within the radius
	/// </summary>
	public class Shocker : FunItem
	{
		/// <summary>
		/// Only the field is declared here.
		/// </summary>
		public float _ShockRadius;
	}
}
