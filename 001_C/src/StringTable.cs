//----------------------------------------------------------------------------------------------------------------------
// The string table of the obfuscated core: only the getters that the built files call, each returning the text
// that its call shows.
//----------------------------------------------------------------------------------------------------------------------
public static class StringTable
{
	// MeshBoneCache.CacheBoneNames
	public static string GetString93() { return "MeshBoneCache: "; }
	public static string GetString94() { return " has no SkinnedMeshRenderer"; }
	public static string GetString95() { return " has no shared mesh"; }
	public static string GetString96() { return " has another mesh"; }

	// dr.ShootEffectManager
	public static string GetString428() { return "ShootEffects"; }
	/// <summary>
	/// Logged when the line pool is empty. The shot is dropped, not queued.
	/// </summary>
	public static string GetString429() { return "ShootEffectManager: no free effect"; }
}
