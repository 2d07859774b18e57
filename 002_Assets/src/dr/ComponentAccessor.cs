/*
 * Finds a named descendant or a component by recursing depth first through Transform.GetChild.
 * This path never checks whether an object is active, so inactive objects are found too. The first
 * match in child order wins.
 */
using UnityEngine;

namespace dr
{
	//--------------------------------------------------------------------------------
	//ComponentAccessor
	//searches a whole hierarchy, the inactive objects included
	//--------------------------------------------------------------------------------
	public static class ComponentAccessor
	{
		//--------------------------------------------------------------------------------
		//GetChildByName
		//the first descendant (depth first) with the given name
		//--------------------------------------------------------------------------------
		public static Transform GetChildByName(string name, Transform root)
		{
			if (!root) return null;
			for (int i = 0; i < root.childCount; ++i)
			{
				Transform child = root.GetChild(i);
				// The root's own name is never compared. A match in child 0's subtree beats child
				// 1, because each child is searched fully before its next sibling.
				if (child.name == name) return child;
				Transform found = GetChildByName(name, child);
				if (found) return found;
			}
			return null;
		}

		public static GameObject GetChildByName(string name, GameObject root)
		{
			if (!root) return null;
			Transform t = GetChildByName(name, root.transform);
			return t ? t.gameObject : null;
		}

		//--------------------------------------------------------------------------------
		//GetComponentInChildren
		//the object itself first, then its descendants (depth first)
		//--------------------------------------------------------------------------------
		public static T GetComponentInChildren<T>(GameObject root) where T : Component
		{
			if (!root) return null;
			// The root's own component wins over any descendant's.
			T c = root.GetComponent<T>();
			if (c) return c;
			Transform t = root.transform;
			for (int i = 0; i < t.childCount; ++i)
			{
				c = GetComponentInChildren<T>(t.GetChild(i).gameObject);
				if (c) return c;
			}
			return null;
		}
	}
}
