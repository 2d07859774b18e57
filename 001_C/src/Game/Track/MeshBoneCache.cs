/*
 * Caches the ordered bone names of a skinned mesh for each mesh. It instantiates a temporary copy
 * of the given object, checks that the SkinnedMeshRenderer found by GetComponentInChildren uses
 * that mesh, records the names, and destroys the copy afterwards. Only a passing check stores
 * names, so a failed mesh is tried again on the next call, while a mesh already cached is not read
 * again. GetBoneNames returns a new array, or null for an unknown mesh.
 */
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
			SkinnedMeshRenderer skinnedRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			if (!skinnedRenderer)
			{
				GameLog.LogError(StringTable.GetString93() + gameObject.name + StringTable.GetString94());
			}
			else if (!skinnedRenderer.sharedMesh)
			{
				GameLog.LogError(StringTable.GetString93() + gameObject.name + StringTable.GetString95());
			}
			else if (skinnedRenderer.sharedMesh != mesh)
			{
				GameLog.LogError(StringTable.GetString93() + gameObject.name + StringTable.GetString96());
			}
			else
			{
				List<string> names = new List<string>(skinnedRenderer.bones.Length);
				foreach (Transform bone in skinnedRenderer.bones)
				{
					names.Add(bone.name);
				}
				boneNames[mesh] = names;
			}
			Object.Destroy(gameObject);
		}
		public static string[] GetBoneNames(Mesh mesh)
		{
			if (!mesh)
			{
				return null;
			}
			List<string> names;
			if (!boneNames.TryGetValue(mesh, out names))
			{
				return null;
			}
			return names.ToArray();
		}
		private static Dictionary<Mesh, List<string>> boneNames = new Dictionary<Mesh, List<string>>();
	}
}
