// Stand-in for the Google Play OBB downloader plugin (project-modified, with Init(string)).
// This is not Android: RunningOnAndroid() is false and there is no expansion folder, so nothing is fetched.
using UnityEngine;

public static class GooglePlayDownloader
{
	static string s_publicKey = string.Empty;

	public static bool RunningOnAndroid()
	{
		return false;
	}

	public static void Init(string publicKey)
	{
		s_publicKey = publicKey;
	}

	public static string GetExpansionFilePath()
	{
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (string.IsNullOrEmpty(expansionFilePath) || !System.IO.Directory.Exists(expansionFilePath))
			return null;
		var files = System.IO.Directory.GetFiles(expansionFilePath, "main.*.obb");
		return files.Length > 0 ? files[0] : null;
	}

	public static void FetchOBB()
	{
		Debug.Log("GooglePlayDownloader: not running on Android, nothing to fetch");
	}
}
