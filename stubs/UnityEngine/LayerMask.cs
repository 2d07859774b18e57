// Stand-in for UnityEngine (Unity 4.x): LayerMask.NameToLayer over a fixed table: Unity's built-in layers and the
// layers of the game's project settings that its code names. An unknown name gives -1, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_names =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"player", "enemy", "enemy_fat", "enemy_trigger", "enemy_collisions", "environment", "hat", "kickable",
			"kicker", "shot_through", "player_trigger", "tutorial", "gui0", "gui1", "gui2", "gui3",
		};

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(s_names, layerName);
		}
	}
}
