using UnityEngine;
using System.Collections.Generic;

namespace Game.Track
{
	public class MeshBoneCache
	{
		public static void CacheBoneNames(GameObject obj, Mesh mesh)
		{
			if (!obj || !mesh)
			{
				return;
			}
			if (boneNames.ContainsKey(mesh))
			{
				return;
			}
			GameObject gameObject = Object.Instantiate(obj) as GameObject;
			if (!gameObject)
			{
				return;
			}
			SkinnedMeshRenderer componentInChildren = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			if (!componentInChildren)
			{
				GameLog.LogError(StringTable.GetString93() + gameObject.name + StringTable.GetString94());
			}
			else if (!componentInChildren.sharedMesh)
			{
				GameLog.LogError(StringTable.GetString93() + gameObject.name + StringTable.GetString95());
			}
			else if (componentInChildren.sharedMesh != mesh)
			{
				GameLog.LogError(StringTable.GetString93() + gameObject.name + StringTable.GetString96());
			}
			else
			{
				List<string> list = new List<string>(componentInChildren.bones.Length);
				Transform[] bones = componentInChildren.bones;
				foreach (Transform transform in bones)
				{
					list.Add(transform.name);
				}
				boneNames[mesh] = list;
			}
			Object.Destroy(gameObject);
		}
		public static string[] GetBoneNames(Mesh mesh)
		{
			if (!mesh)
			{
				return null;
			}
			List<string> value;
			if (!boneNames.TryGetValue(mesh, out value))
			{
				return null;
			}
			return value.ToArray();
		}
		private static Dictionary<Mesh, List<string>> boneNames = new Dictionary<Mesh, List<string>>();
	}
}
